/*
 * RDM parameter ids as 16-bit values. RdmPackageParser writes a request's id into offsets 21 and
 * 22 high byte first and turns a response's id back into this enum. The high byte groups related
 * ids: 0x00 for discovery, status and device information, 0x01 for slots, 0x02 for sensors, 0x04
 * for hours, lamp and power cycles, 0x05 for display, 0x06 for pan, tilt and clock, and 0x10 for
 * identify, reset, power, self test and presets.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum ParameterId
    {
        /// <summary>
        /// Zero is also the default of an unset ParameterId, so an RdmAnswer built without one
        /// reads UNKNOWN.
        /// </summary>
        UNKNOWN = 0x0000,
        DISC_UNIQUE_BRANCH = 0x0001,
        DISC_MUTE = 0x0002,
        DISC_UN_MUTE = 0x0003,
        PROXIED_DEVICES = 0x0010,
        PROXIED_DEVICE_COUNT = 0x0011,
        COMMS_STATUS = 0x0015,
        QUEUED_MESSAGE = 0x0020,
        STATUS_MESSAGES = 0x0030,
        STATUS_ID_DESCRIPTION = 0x0031,
        CLEAR_STATUS_ID = 0x0032,
        SUB_DEVICE_STATUS_REPORT_THRESHOLD = 0x0033,
        SUPPORTED_PARAMETERS = 0x0050,
        PARAMETER_DESCRIPTION = 0x0051,
        DEVICE_INFO = 0x0060,
        PRODUCT_DETAIL_ID_LIST = 0x0070,
        DEVICE_MODEL_DESCRIPTION = 0x0080,
        MANUFACTURER_LABEL = 0x0081,
        DEVICE_LABEL = 0x0082,
        FACTORY_DEFAULTS = 0x0090,
        LANGUAGE_CAPABILITIES = 0x00A0,
        LANGUAGE = 0x00B0,
        SOFTWARE_VERSION_LABEL = 0x00C0,
        BOOT_SOFTWARE_VERSION_ID = 0x00C1,
        BOOT_SOFTWARE_VERSION_LABEL = 0x00C2,
        DMX_PERSONALITY = 0x00E0,
        DMX_PERSONALITY_DESCRIPTION = 0x00E1,
        DMX_START_ADDRESS = 0x00F0,
        SLOT_INFO = 0x0120,
        SLOT_DESCRIPTION = 0x0121,
        DEFAULT_SLOT_VALUE = 0x0122,
        SENSOR_DEFINITION = 0x0200,
        SENSOR_VALUE = 0x0201,
        RECORD_SENSORS = 0x0202,
        DEVICE_HOURS = 0x0400,
        LAMP_HOURS = 0x0401,
        LAMP_STRIKES = 0x0402,
        LAMP_STATE = 0x0403,
        LAMP_ON_MODE = 0x0404,
        DEVICE_POWER_CYCLES = 0x0405,
        DISPLAY_INVERT = 0x0500,
        DISPLAY_LEVEL = 0x0501,
        PAN_INVERT = 0x0600,
        TILT_INVERT = 0x0601,
        PAN_TILT_SWAP = 0x0602,
        REAL_TIME_CLOCK = 0x0603,
        IDENTIFY_DEVICE = 0x1000,
        RESET_DEVICE = 0x1001,
        POWER_STATE = 0x1010,
        PERFORM_SELFTEST = 0x1020,
        SELF_TEST_DESCRIPTION = 0x1021,
        CAPTURE_PRESET = 0x1030,
        PRESET_PLAYBACK = 0x1031
    }
}
