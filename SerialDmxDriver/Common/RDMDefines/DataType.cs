/*
 * RDM data type codes from 0x00 to 0x08, covering bit fields, ASCII text, and signed or unsigned
 * bytes, words and double words.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum DataType
    {
        DS_NOT_DEFINED = 0x00,
        DS_BIT_FIELD = 0x01,
        DS_ASCII = 0x02,
        DS_UNSIGNED_BYTE = 0x03,
        DS_SIGNED_BYTE = 0x04,
        DS_UNSIGNED_WORD = 0x05,
        DS_SIGNED_WORD = 0x06,
        DS_UNSIGNED_DWORD = 0x07,
        DS_SIGNED_DWORD = 0x08,
    }
}
