/*
 * Defines the reply labels a widget can send back as a fixed set of static instances, each
 * carrying its label byte and an expected minimum and maximum data size. FromLabel turns a
 * received label byte into the matching instance by scanning the public static fields through
 * reflection.
 */
using System;
using System.Linq;

namespace SerialDmxDriver.DmxUsbPro
{
    public class EnttecReplyLabel
    {
        public static EnttecReplyLabel UNKNOWN = new EnttecReplyLabel(0, 0, 0);
        public static EnttecReplyLabel PROGRAM_FLASH_PAGE_REPLY = new EnttecReplyLabel(2, 4, 4);
        public static EnttecReplyLabel GET_WIDGET_PARAMETERS_REPLY = new EnttecReplyLabel(3, 5, -1);
        public static EnttecReplyLabel RECEIVED_DMX_PACKET = new EnttecReplyLabel(5, 2, 514);
        public static EnttecReplyLabel RECEIVED_DMX_CHANGE_OF_STATE_PACKET = new EnttecReplyLabel(9, 7, 7 + 39);
        public static EnttecReplyLabel GET_WIDGET_SERIAL_NUMBER_REPLY = new EnttecReplyLabel(10, 4, 4);
        public static EnttecReplyLabel RDM_TIMEOUT_REPLY = new EnttecReplyLabel(0x0C, 0, 0);

        private EnttecReplyLabel(byte label, int expectedDataSizeMin, int expectedDataSizeMax)
        {
            Label = label;
            ExpectedDataSizeMin = expectedDataSizeMin;
            ExpectedDataSizeMax = expectedDataSizeMax;
        }

        public byte Label { get; }
        public int ExpectedDataSizeMin { get; }
        public int ExpectedDataSizeMax { get; }

        public static EnttecReplyLabel FromLabel(byte label)
        {
            // The label bytes here are all distinct, so at most one field matches and field order
            // does not affect the result. Label 0 returns UNKNOWN.
            var field = typeof(EnttecReplyLabel).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(EnttecReplyLabel) && ((EnttecReplyLabel)f.GetValue(null)).Label == label);

            if (field == null)
            {
                // Any byte not listed, such as 7, throws instead of returning UNKNOWN.
                throw new ArgumentException("Unknown label");
            }

            return (EnttecReplyLabel)field.GetValue(null);
        }
    }
}
