/*
 * Status type codes in which each cleared value is its base type plus 0x10, so STATUS_WARNING,
 * 0x03, becomes 0x13 once cleared.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum StatusType
    {
        STATUS_NONE = 0x00,
        STATUS_GET_LAST_MESSAGE = 0x01,
        STATUS_ADVISORY = 0x02,
        STATUS_WARNING = 0x03,
        STATUS_ERROR = 0x04,
        STATUS_ADVISORY_CLEARED = 0x12,
        STATUS_WARNING_CLEARED = 0x13,
        STATUS_ERROR_CLEARED = 0x14
    }
}
