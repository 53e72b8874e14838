/*
 * Response type byte of an RDM reply, which RdmPackageParser reads at offset 16 of the package.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum ResponseType
    {
        RESPONSE_TYPE_ACK = 0x00,
        RESPONSE_TYPE_ACK_TIMER = 0x01,
        RESPONSE_TYPE_NACK_REASON = 0x02,
        RESPONSE_TYPE_ACK_OVERFLOW = 0x03
    }
}
