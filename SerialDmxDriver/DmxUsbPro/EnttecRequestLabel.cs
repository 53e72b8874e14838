/*
 * Defines the request labels sent to a widget as static instances, each with two label bytes and
 * an expected minimum and maximum data size. Most entries use the three-argument constructor,
 * which copies the label into Label2, while four entries pass a distinct second byte. FromLabel
 * finds an instance by both bytes through reflection over the public static fields.
 */
using System;
using System.Linq;

namespace SerialDmxDriver.DmxUsbPro
{
    public class EnttecRequestLabel
    {
        public static EnttecRequestLabel REPROGRAM_FIRMWARE_REQUEST = new EnttecRequestLabel(1, 0, 0);
        public static EnttecRequestLabel PROGRAM_FLASH_PAGE_REQUEST = new EnttecRequestLabel(2, 64, 64);
        public static EnttecRequestLabel GET_WIDGET_PARAMETERS_REQUEST = new EnttecRequestLabel(3, 2, 2);
        public static EnttecRequestLabel SET_WIDGET_PARAMETERS_REQUEST = new EnttecRequestLabel(4, 5, -1);
        public static EnttecRequestLabel OUTPUT_ONLY_SEND_DMX_PACKET_REQUEST = new EnttecRequestLabel(6, 135, 25, 513);
        public static EnttecRequestLabel SEND_RDM_PACKET_REQUEST = new EnttecRequestLabel(7, 236, 1, 513);
        public static EnttecRequestLabel RECEIVE_DMX_ON_CHANGE = new EnttecRequestLabel(8, 197, 1, 1);
        public static EnttecRequestLabel GET_WIDGET_SERIAL_NUMBER_REQUEST = new EnttecRequestLabel(10, 0, 0);
        public static EnttecRequestLabel SEND_RDM_DISCOVERY_REQUEST = new EnttecRequestLabel(11, 196, 38, 38);
        public static EnttecRequestLabel ENABLE_PRO_A = new EnttecRequestLabel(0x4D, 0, 0);
        public static EnttecRequestLabel ENABLE_PRO_B = new EnttecRequestLabel(0x4E, 0, 0);
        public static EnttecRequestLabel ENABLE_PRO_C = new EnttecRequestLabel(0x0E, 0, 0);
        public static EnttecRequestLabel ESTA_ID = new EnttecRequestLabel(0xA1, 0, 0);

        /// <summary>
        /// Sets Label2 equal to Label1, which is what lets the one-byte FromLabel find these
        /// entries.
        /// </summary>
        private EnttecRequestLabel(byte label, int expectedDataSizeMin, int expectedDataSizeMax) : this(label, label, expectedDataSizeMin, expectedDataSizeMax)
        {
        }

        private EnttecRequestLabel(byte label1, byte label2, int expectedDataSizeMin, int expectedDataSizeMax)
        {
            Label1 = label1;
            Label2 = label2;
            ExpectedDataSizeMin = expectedDataSizeMin;
            ExpectedDataSizeMax = expectedDataSizeMax;
        }

        public byte Label1 { get; }
        public byte Label2 { get; }
        public int ExpectedDataSizeMin { get; }
        public int ExpectedDataSizeMax { get; }

        public static EnttecRequestLabel FromLabel(byte label)
        {
            // Passes the byte twice, so it finds only entries whose two labels are equal.
            // FromLabel(6) throws, and OUTPUT_ONLY_SEND_DMX_PACKET_REQUEST has to be looked up
            // with FromLabel(6, 135).
            return FromLabel(label, label);
        }

        public static EnttecRequestLabel FromLabel(byte label, byte label2)
        {
            // Every Label1 and Label2 pair here is distinct, so at most one field matches whatever
            // order GetFields returns.
            var field = typeof(EnttecRequestLabel).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).FirstOrDefault(f => {
                if (f.FieldType != typeof(EnttecRequestLabel))
                {
                    return false;
                }
                var enttecRequestLabel = (EnttecRequestLabel)f.GetValue(null);
                return enttecRequestLabel.Label1 == label && enttecRequestLabel.Label2 == label2;
            });

            if (field == null)
            {
                // A pair that is not listed throws instead of returning a default.
                throw new ArgumentException("Unknown label");
            }

            return (EnttecRequestLabel)field.GetValue(null);
        }
    }
}
