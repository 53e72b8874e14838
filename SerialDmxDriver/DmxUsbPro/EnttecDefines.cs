/*
 * Constants for Enttec widget packets: framing bytes, header sizes, accepted firmware versions,
 * reply field offsets and default discovery retries. A packet is the start byte, a label, a
 * two-byte little-endian data length, the data, then the end byte.
 */
namespace SerialDmxDriver.DmxUsbPro
{
    public class EnttecDefines
    {
        public EnttecDefines()
        {
        }

        /// <summary>
        /// A GET_WIDGET_PARAMETERS reply is accepted only if its firmware MSB and LSB match this
        /// pair or the MK2 pair below; MK2 devices also get pro mode enabled.
        /// </summary>
        public static readonly int REQUIRED_FIRMWARE_MSB = 2;

        public static readonly int REQUIRED_FIRMWARE_LSB = 4;

        public static readonly int REQUIRED_FIRMWARE_MSB_MK2 = 4;

        public static readonly int REQUIRED_FIRMWARE_LSB_MK2 = 14;

        public static readonly int PACKAGE_HEADER_DATA = 4;

        /// <summary>
        /// Header plus one end byte: n data bytes make an n + 5 byte packet, so the 4-byte serial
        /// reply is 9 bytes.
        /// </summary>
        public static readonly int PACKAGE_EXTRA_DATA = PACKAGE_HEADER_DATA + 1;

        public static readonly byte PACKAGE_START = 0x7E;

        public static readonly byte PACKAGE_END = 0xE7;

        /// <summary>
        /// Default number of retries for "mute" command during RDM discovery, if not configured.
        /// </summary>
        public static readonly int RDM_DISCOVER_RETRIES = 10;

        /// <summary>
        /// Default attempts for DISC_UNIQUE_BRANCH probing.
        /// Used when no custom value is supplied via ConfigureRdmDiscovery.
        /// </summary>
        public static readonly int RDM_DISCOVER_BRANCH_ATTEMPTS = 5;

        public static readonly int PACKAGE_LABEL_POS = 1;

        /// <summary>
        /// Offsets count from packet start, so the firmware LSB is the first byte after the
        /// four-byte header.
        /// </summary>
        public static readonly int GET_WIDGET_PARAMETERS_REPLY_FIRMWARE_LSB = PACKAGE_HEADER_DATA;

        public static readonly int GET_WIDGET_PARAMETERS_REPLY_FIRMWARE_MSB = PACKAGE_HEADER_DATA + 1;

        public static readonly int GET_WIDGET_PARAMETERS_REPLY_DMX_OUT_BREAK_TIME = PACKAGE_HEADER_DATA + 2;

        public static readonly int GET_WIDGET_PARAMETERS_REPLY_DMX_OUT_MARK_AFTER_BREAK = PACKAGE_HEADER_DATA + 3;

        public static readonly int GET_WIDGET_PARAMETERS_REPLY_DMX_OUTPUT_RATE = PACKAGE_HEADER_DATA + 4;

        public static readonly int GET_WIDGET_PARAMETERS_REPLY_USER_DEFINED_PARAMS_START = PACKAGE_HEADER_DATA + 5;

        public static readonly int DMX_START_CODE = 0x7E;


    }
}
