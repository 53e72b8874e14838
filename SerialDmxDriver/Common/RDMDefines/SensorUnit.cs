/*
 * Unit codes for RDM sensor readings, numbered from 0x00 to 0x1C with no gaps. They cover
 * temperature, electrical quantities, frequency, mass, length, area and volume, force, energy,
 * pressure, time, angles, light and bytes.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum SensorUnit
    {
        /// <summary>
        /// Zero, so an unset SensorUnit reads as UNITS_NONE.
        /// </summary>
        UNITS_NONE = 0x00,
        UNITS_CENTIGRADE = 0x01,
        UNITS_VOLTS_DC = 0x02,
        UNITS_VOLTS_AC_PEAK = 0x03,
        UNITS_VOLTS_AC_RMS = 0x04,
        UNITS_AMPERE_DC = 0x05,
        UNITS_AMPERE_AC_PEAK = 0x06,
        UNITS_AMPERE_AC_RMS = 0x07,
        UNITS_HERTZ = 0x08,
        UNITS_OHM = 0x09,
        UNITS_WATT = 0x0A,
        UNITS_KILOGRAM = 0x0B,
        UNITS_METERS = 0x0C,
        UNITS_METERS_SQUARED = 0x0D,
        UNITS_METERS_CUBED = 0x0E,
        UNITS_KILOGRAMMES_PER_METER_CUBED = 0x0F,
        UNITS_METERS_PER_SECOND = 0x10,
        UNITS_METERS_PER_SECOND_SQUARED = 0x11,
        UNITS_NEWTON = 0x12,
        UNITS_JOULE = 0x13,
        UNITS_PASCAL = 0x14,
        UNITS_SECOND = 0x15,
        UNITS_DEGREE = 0x16,
        UNITS_STERADIAN = 0x17,
        UNITS_CANDELA = 0x18,
        UNITS_LUMEN = 0x19,
        UNITS_LUX = 0x1A,
        UNITS_IRE = 0x1B,
        UNITS_BYTE = 0x1C
    }
}
