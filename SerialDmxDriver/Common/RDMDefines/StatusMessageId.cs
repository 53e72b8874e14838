/*
 * Status message ids grouped by high nibble: 0x0 for calibration and sensors, 0x1 for lamp, 0x2
 * for temperature and sensor range, 0x3 for phase, voltage and current, 0x4 for dimmer slot,
 * breaker and watts, and 0x5 for readiness and fluid.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum StatusMessageId
    {
        STS_CAL_FAIL = 0x01,
        STS_SENS_NOT_FOUND = 0x02,
        STS_SENS_ALWAYS_ON = 0x03,
        STS_LAMP_DOUSED = 0x11,
        STS_LAMP_STRIKE = 0x12,
        STS_OVERTEMP = 0x21,
        STS_UNDERTEMP = 0x22,
        STS_SENS_OUT_RANGE = 0x23,
        STS_OVERVOLTAGE_PHASE = 0x31,
        STS_UNDERVOLTAGE_PHASE = 0x32,
        STS_OVERCURRENT = 0x33,
        STS_UNDERCURRENT = 0x34,
        STS_PHASE = 0x35,
        STS_PHASE_ERROR = 0x36,
        STS_AMPS = 0x37,
        STS_VOLTS = 0x38,
        STS_DIMSLOT_OCCUPIED = 0x41,
        STS_BREAKER_TRIP = 0x42,
        STS_WATTS = 0x43,
        STS_DIM_FAILURE = 0x44,
        STS_READY = 0x50,
        STS_NOT_READY = 0x51,
        STS_LOW_FLUID = 0x52
    }
}
