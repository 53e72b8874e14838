/*
 * Start code and sub-start code, which CreateRdmPackage writes as the first two package bytes.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum CommonCodes
    {
        RDM_START_CODE = 0xCC,
        RDM_SUB_START_CODE = 0x01
    }
}
