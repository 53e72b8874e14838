/*
 * POWER_STATE values, where normal is 0xFF rather than continuing the 0x00 to 0x02 sequence.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum PowerState
    {
        POWER_STATE_FULL_OFF = 0x00,
        POWER_STATE_SHUTDOWN = 0x01,
        POWER_STATE_STANDBY = 0x02,
        POWER_STATE_NORMAL = 0xFF
    }
}
