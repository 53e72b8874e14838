/*
 * Command codes in which CC_GET_SET, 0x03, is CC_GET and CC_SET combined as bits.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum ParameterDescriptionCommandCodes
    {
        CC_GET = 0x01,
        CC_SET = 0x02,
        CC_GET_SET = 0x03
    }
}
