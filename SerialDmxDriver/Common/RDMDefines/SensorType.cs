/*
 * Numeric codes naming the kind of quantity a sensor reports, in one gapless run plus a separate
 * catch-all code.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    /// <summary>
    /// Kind of quantity a sensor measures, paired with a SensorUnit.
    /// </summary>
    public enum SensorType
    {
        /// <summary>
        /// Codes 0x00 to 0x20 have no gaps, so any byte in that range casts to a named member.
        /// </summary>
        SENS_TEMPERATURE = 0x00,
        SENS_VOLTAGE = 0x01,
        SENS_CURRENT = 0x02,
        SENS_FREQUENCY = 0x03,
        SENS_RESISTANCE = 0x04,
        SENS_POWER = 0x05,
        SENS_MASS = 0x06,
        SENS_LENGTH = 0x07,
        SENS_AREA = 0x08,
        SENS_VOLUME = 0x09,
        SENS_DENSITY = 0x0A,
        SENS_VELOCITY = 0x0B,
        SENS_ACCELERATION = 0x0C,
        SENS_FORCE = 0x0D,
        SENS_ENERGY = 0x0E,
        SENS_PRESSURE = 0x0F,
        SENS_TIME = 0x10,
        SENS_ANGLE = 0x11,
        SENS_POSITION_X = 0x12,
        SENS_POSITION_Y = 0x13,
        SENS_POSITION_Z = 0x14,
        SENS_ANGULAR_VELOCITY = 0x15,
        SENS_LUMINOUS_INTENSITY = 0x16,
        SENS_LUMINOUS_FLUX = 0x17,
        SENS_ILLUMINANCE = 0x18,
        SENS_CHROMINANCE_RED = 0x19,
        SENS_CHROMINANCE_GREEN = 0x1A,
        SENS_CHROMINANCE_BLUE = 0x1B,
        SENS_CONTACTS = 0x1C,
        SENS_MEMORY = 0x1D,
        SENS_ITEMS = 0x1E,
        SENS_HUMIDITY = 0x1F,
        SENS_COUNTER_16BIT = 0x20,
        /// <summary>
        /// The catch-all sits apart at 0x7F; codes 0x21 to 0x7E still cast to this enum without
        /// error but match no name.
        /// </summary>
        SENS_OTHER = 0x7F
    }
}
