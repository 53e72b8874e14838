/*
 * Fixes where each field of the 38-byte DrivePortMsData status package sits, as a byte index and a
 * bit index. The DrivePortMsData byte-array constructor reads these positions through its
 * GetBitFlag, Get2BitValue, Get3BitValue, Get8BitValue and Get16BitValue helpers. Because the
 * constructor is private, the static instances are the only values that exist. BitOffset is the
 * flag's own bit for single-bit fields and the highest bit for multi-bit fields; it is ignored for
 * whole-byte and two-byte fields.
 */
namespace DrivePortNetModel
{
    public class DrivePortMsDataPackageOffsets
    {
        //ByteOffset, BitOffset
        public static readonly DrivePortMsDataPackageOffsets STATUS_GO_BUTTON = new DrivePortMsDataPackageOffsets(0, 0);
        public static readonly DrivePortMsDataPackageOffsets STATUS_INVERT_MOVEMENT = new DrivePortMsDataPackageOffsets(1, 0);
        public static readonly DrivePortMsDataPackageOffsets STATUS_AUTOMATIC_PHASE_CORRECTION = new DrivePortMsDataPackageOffsets(1, 1);
        /// <summary>
        /// Two-byte fields span ByteOffset and the next byte, high byte first: byte 2 = 0x01 and
        /// byte 3 = 0x2C give 0x012C = 300. The next field therefore starts two bytes later.
        /// </summary>
        public static readonly DrivePortMsDataPackageOffsets DMX_START_ADDRESS = new DrivePortMsDataPackageOffsets(2, 0);     //2 bytes
        public static readonly DrivePortMsDataPackageOffsets DMX_GROUP_MOVEMENT = new DrivePortMsDataPackageOffsets(4, 0);     //2 bytes
        public static readonly DrivePortMsDataPackageOffsets DMX512_CONSENT = new DrivePortMsDataPackageOffsets(6, 0);     //2 bytes
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L1_ZC_ERROR = new DrivePortMsDataPackageOffsets(8, 2);
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L1_AC_MAINS_PHASE = new DrivePortMsDataPackageOffsets(8, 1);
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L2_ZC_ERROR = new DrivePortMsDataPackageOffsets(9, 2);
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L2_AC_MAINS_PHASE = new DrivePortMsDataPackageOffsets(9, 1);
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L3_ZC_ERROR = new DrivePortMsDataPackageOffsets(10, 2);
        public static readonly DrivePortMsDataPackageOffsets STATUS_PHASE_L3_AC_MAINS_PHASE = new DrivePortMsDataPackageOffsets(10, 1);
        public static readonly DrivePortMsDataPackageOffsets STATUS_MOTOR_POWER_UNIT_ERROR = new DrivePortMsDataPackageOffsets(11, 2);
        /// <summary>
        /// Two-bit fields are read from bits BitOffset and BitOffset-1, so (11, 1) gives bits 1-0.
        /// The constructor maps these values as 0 to HALT, 1 to UP, 2 to DOWN and 3 to HALT.
        /// </summary>
        public static readonly DrivePortMsDataPackageOffsets STATUS_MOTOR_MOVEMENT = new DrivePortMsDataPackageOffsets(11, 1);
        public static readonly DrivePortMsDataPackageOffsets STATUS_LOAD_SENSOR_ERROR = new DrivePortMsDataPackageOffsets(12, 0);
        public static readonly DrivePortMsDataPackageOffsets CONFIGURATION_LOAD_SENSOR_MODE = new DrivePortMsDataPackageOffsets(13, 1);
        public static readonly DrivePortMsDataPackageOffsets LOAD = new DrivePortMsDataPackageOffsets(14, 0);
        public static readonly DrivePortMsDataPackageOffsets STATUS_LENGTH_SENSOR_ERROR = new DrivePortMsDataPackageOffsets(16, 0);
        public static readonly DrivePortMsDataPackageOffsets CONFIGURATION_LENGTH_SENSOR_MODE = new DrivePortMsDataPackageOffsets(17, 0);
        public static readonly DrivePortMsDataPackageOffsets CHAIN_LENGTH_TIME_BASED = new DrivePortMsDataPackageOffsets(18, 0);
        public static readonly DrivePortMsDataPackageOffsets CHAIN_LENGTH_SENSOR_BASED = new DrivePortMsDataPackageOffsets(20, 0);
        public static readonly DrivePortMsDataPackageOffsets MOTOR_VELOCITY_DOWN = new DrivePortMsDataPackageOffsets(22, 0);
        public static readonly DrivePortMsDataPackageOffsets MOTOR_VELOCITY_UP = new DrivePortMsDataPackageOffsets(24, 0);
        public static readonly DrivePortMsDataPackageOffsets CHAIN_LINK_LENGTH = new DrivePortMsDataPackageOffsets(26, 0);
        /// <summary>
        /// Three-bit fields are read from bit BitOffset down to BitOffset-2, so (27, 6) gives bits
        /// 6-4. This field shares byte 27 with the two-bit load status at bits 1-0.
        /// </summary>
        public static readonly DrivePortMsDataPackageOffsets STATUS_RANGE_MONITORING_LENGTH = new DrivePortMsDataPackageOffsets(27, 6);
        public static readonly DrivePortMsDataPackageOffsets STATUS_RANGE_MONITORING_LOAD = new DrivePortMsDataPackageOffsets(27, 1);
        public static readonly DrivePortMsDataPackageOffsets CONFIGURATION_RANGE_MONITORING_LOAD = new DrivePortMsDataPackageOffsets(28, 0);
        public static readonly DrivePortMsDataPackageOffsets CONFIGURATION_RANGE_MONITORING_LENGTH = new DrivePortMsDataPackageOffsets(28, 1);
        public static readonly DrivePortMsDataPackageOffsets LOAD_LOWER_LIMIT = new DrivePortMsDataPackageOffsets(29, 0);
        public static readonly DrivePortMsDataPackageOffsets LOAD_UPPER_LIMIT = new DrivePortMsDataPackageOffsets(31, 0);
        public static readonly DrivePortMsDataPackageOffsets CHAIN_LENGTH_LOWER_LIMIT = new DrivePortMsDataPackageOffsets(33, 0);
        public static readonly DrivePortMsDataPackageOffsets CHAIN_LENGTH_UPPER_LIMIT = new DrivePortMsDataPackageOffsets(35, 0);
        public static readonly DrivePortMsDataPackageOffsets REMAINING_RETRACT_TIME = new DrivePortMsDataPackageOffsets(37, 0);

        /// <summary>
        /// Derived from the last field as 37 + 1 = 38 bytes, the minimum length the DrivePortMsData
        /// constructor accepts. It must be declared below REMAINING_RETRACT_TIME because static
        /// initializers run in textual order. A new field beyond byte 37 means this expression must
        /// change.
        /// </summary>
        public static readonly int PackageSize = DrivePortMsDataPackageOffsets.REMAINING_RETRACT_TIME.ByteOffset + 1;
        


        public int ByteOffset { get; }
        public int BitOffset { get; }

        /// <summary>
        /// bitOffset defaults to 0, though every instance above passes it explicitly.
        /// </summary>
        private DrivePortMsDataPackageOffsets(int byteOffset, int bitOffset = 0)
        {
            ByteOffset = byteOffset;
            BitOffset = bitOffset;
        }

       
    }
}
