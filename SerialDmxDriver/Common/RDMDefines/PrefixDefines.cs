/*
 * Numeric codes for the decimal scale prefixes of sensor values, kept in two ranges: fractional
 * and multiplying.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    /// <summary>
    /// Decimal scale prefix applied to sensor values.
    /// </summary>
    public enum PrefixDefines
    {
        PREFIX_NONE = 0x00,
        /// <summary>
        /// Fractional prefixes take 0x01 to 0x0A, one step per prefix.
        /// </summary>
        PREFIX_DECI = 0x01,
        PREFIX_CENTI = 0x02,
        PREFIX_MILLI = 0x03,
        PREFIX_MICRO = 0x04,
        PREFIX_NANO = 0x05,
        PREFIX_PICO = 0x06,
        PREFIX_FEMPTO = 0x07,
        PREFIX_ATTO = 0x08,
        PREFIX_ZEPTO = 0x09,
        PREFIX_YOCTO = 0x0A,
        /// <summary>
        /// Multiplying prefixes restart at 0x11, leaving 0x0B to 0x10 unnamed.
        /// </summary>
        PREFIX_DECA = 0x11,
        PREFIX_HECTO = 0x12,
        PREFIX_KILO = 0x13,
        PREFIX_MEGA = 0x14,
        PREFIX_GIGA = 0x15,
        PREFIX_TERRA = 0x16,
        PREFIX_PETA = 0x17,
        PREFIX_EXA = 0x18,
        PREFIX_ZETTA = 0x19,
        PREFIX_YOTTA = 0x1A
    }
}
