/*
 * Reason codes for a negative RDM acknowledgement, numbered 0x0000 to 0x000A with no gaps. Each is
 * a 16-bit value.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum ResponseNackReason
    {
        NR_UNKNOWN_PID = 0x0000,
        NR_FORMAT_ERROR = 0x0001,
        NR_HARDWARE_FAULT = 0x0002,
        NR_PROXY_REJECT = 0x0003,
        NR_WRITE_PROTECT = 0x0004,
        NR_UNSUPPORTED_COMMAND_CLASS = 0x0005,
        NR_DATA_OUT_OF_RANGE = 0x0006,
        NR_BUFFER_FULL = 0x0007,
        NR_PACKET_SIZE_UNSUPPORTED = 0x0008,
        NR_SUB_DEVICE_OUT_OF_RANGE = 0x0009,
        NR_PROXY_BUFFER_FULL = 0x000A
    }
}
