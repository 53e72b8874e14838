/*
 * Defines the integer-backed enumerations shared by the drive port model: parameter identifiers,
 * mains phases, worker state, error kinds, movement directions, group errors, range-monitoring
 * statuses and load sensor modes.
 */
namespace DrivePortNetModel
{
    /// <summary>
    /// Members are matched by numeric value, not by declaration order, so the two load sensor
    /// entries listed last still fall between the load range and the chain length range.
    /// </summary>
    public enum DrivePortParameterId
    {
        /// <summary>
        /// Zero is the default for an unset field of this type, so such a field reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        MS_DRIVE_PORT_DATA = 0x8000, // 32768
        MS_MOVEMENT_INVERT = 0x8001, // 32769
        MS_AUTO_PHASE_CORRECTION = 0x8002, // 32770
        MS_DMX_CONSENT = 0x8003, // 32771
        MS_RETRACT = 0x8004, // 32772
        MS_DMX_GROUP_MOVEMENT = 0x8005, // 32773
        MS_LOAD_MODE = 0x8010, // 32784
        MS_LOAD_MONITORING = 0x8011, // 32785
        MS_LOAD_LOWER_LIMIT = 0x8012, // 32786
        MS_LOAD_UPPER_LIMIT = 0x8013, // 32787
        MS_CHAIN_LENGTH_MODE = 0x8020, // 32800
        MS_CHAIN_LENGTH_MONITORING = 0x8021, // 32801
        MS_CHAIN_LENGTH_LOWER_LIMIT = 0x8022, // 32802
        MS_CHAIN_LENGTH_UPPER_LIMIT = 0x8023, // 32803
        MS_CHAIN_VELOCITY_DOWN = 0x8028, // 32808
        MS_CHAIN_VELOCITY_UP = 0x8029, // 32809
        MS_CHAIN_LINK_LENGTH = 0x802A, // 32810
        MS_CHAIN_LENGTH = 0x802F, // 32815
        MS_DIAG_REQUEST = 0xFFD0, // 65488
        MS_LOAD_SENSOR_COUNT = 0x8018, // 32792
        MS_LOAD_SENSOR_DESC = 0x8019, // 32793
    }

    public enum AcMainsPhase
    {
        L1 = 0,
        L2 = 1,
        L3 = 2,
        NOT_CONNECTED = 3
    }

    public enum HwCommunicationWorkerState
    {
        UNINITIALIZED = 0,
        STARTED = 1,
        ERROR_WIDGET_CONNECTION = 2
    }

    public enum DrivePortErrorType
    {
        ERROR_NOT_RESPONDING = 0,
        ERROR_OVERLOAD = 1,
        ERROR_UNDERLOAD = 2,
        ERROR_POSITION_LOW = 3,
        ERROR_POSITION_HIGH = 4,
        ERROR_PHASE_L1 = 5,
        ERROR_PHASE_L2 = 6,
        ERROR_PHASE_L3 = 7,
        ERROR_BREAKER_TRIP = 8,
        ERROR_POWER_UNIT = 9,
        ERROR_LOAD_SENSOR = 10,
        ERROR_LENGTH_SENSOR = 11,
        ERROR_RETRACT_EMERGENCY_MISMATCH = 12,
        ERROR_UNKNOWN_CODE = 13
    }

    public enum DrivePortDirection
    {
        DOWN = 0,
        UP = 1,
        HALT = 2,
        TARGET = 3,
    }

    /// <summary>
    /// No explicit values are given, so the members take 0 to 3 in declaration order, and inserting
    /// or reordering a member changes the numbers of every member after it.
    /// </summary>
    public enum GroupError
    {
        MAX_POS_DIFF_EXCEEDED,
        MAX_LOAD_DIFF_EXCEEDED,
        NON_SIMULTANEOUS_MOVEMENT,
        GROUP_MEMBER_UNHEALTHY
    }

    /// <summary>
    /// Values 3 and 4 carry a RESERVE prefix, while the load status below stops at 2.
    /// </summary>
    public enum StatusRangeMonitoringLength
    {
        OK = 0,
        EXCEEDED_LOWER_SOFTWARE_LIMIT = 1,
        EXCEEDED_UPPER_SOFTWARE_LIMIT = 2,
        RESERVE_EXCEEDED_LOWER_HARDWARE_LIMIT = 3,
        RESERVE_EXCEEDED_UPPER_HARDWARE_LIMIT = 4,
    }

    public enum StatusRangeMonitoringLoad
    {
        OK = 0,
        EXCEEDED_LOWER_LIMIT = 1,
        EXCEEDED_UPPER_LIMIT = 2,
    }

    public enum ConfigurationLoadSensorMode
    {
        FORCE_SENSOR_INACTIVE = 0,
        FORCE_SENSOR_TECSIS_F53C1 = 1,
        /// <summary>
        /// Values 2 and 3 have no name here, so casting either one gives a value that matches no
        /// member.
        /// </summary>
        FORCE_SENSOR_UNKNOWN = 4
    }
}
