/*
 * Represents an RDM UID as a 16-bit ESTA id plus a 32-bit device id. It converts between six
 * big-endian bytes, a packed 48-bit long and hex strings. For in-range values GetBytes and
 * FromBytes undo each other, as do GetLong and FromLong, and ToString output parses back through
 * FromString. Equality compares both parts.
 */
using System.Globalization;

namespace SerialDmxDriver.Common.RDM
{
    public class RdmUid
    {
        public long DeviceId { get; set; }
        public long EstaId { get; set; }

        /// <summary>
        /// Leaves both parts zero, the same value as RdmUidUtils.NullId.
        /// </summary>
        public RdmUid()
        {

        }

        public RdmUid(long deviceId, long estaId)
        {
            DeviceId = deviceId;
            EstaId = estaId;
        }

        /// <summary>
        /// The order is ESTA high byte, ESTA low byte, then the device id from its top byte down,
        /// and bits above those widths are dropped. For example, 1234:00000001 gives 12 34 00 00 00
        /// 01.
        /// </summary>
        public byte[] GetBytes()
        {
            return new[]
            {
                (byte)(EstaId >> 8), (byte)(EstaId),
                (byte)(DeviceId>> 24),
                (byte)(DeviceId >> 16),
                (byte)(DeviceId >> 8),
                (byte)(DeviceId )
            };
        }

        /// <summary>
        /// Packs the id into 48 bits. For example, 1234:00000001 gives 0x123400000001. DeviceId is
        /// masked so a negative value does not spill into the ESTA bits.
        /// </summary>
        public long GetLong()
        {
            return (EstaId << 32) | (DeviceId & 0xFFFFFFFF);
        }

        /// <summary>
        /// Same as ToString but with '-' between the parts, so FromString needs "-" as its
        /// delimiter to read it back.
        /// </summary>
        public string ToAlternativeString()
        {
            var estaIdString = string.Format("{0:X4}", EstaId); // 4 digits hex
            var devIdString = string.Format("{0:X8}", DeviceId); // 8 digits hex
            return estaIdString + "-" + devIdString;
        }

        public override string ToString()
        {
            var estaIdString = string.Format("{0:X4}", EstaId); // 4 digits hex
            var devIdString = string.Format("{0:X8}", DeviceId); // 8 digits hex
            return estaIdString + ":" + devIdString;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj == this)
            {
                return true;
            }
            if (!(obj is RdmUid))
            {
                return false;
            }
            var uid = (RdmUid)obj;
            // Compares by value, so List.Contains and dictionary keys match separately created
            // UIDs with the same parts.
            return uid.EstaId == EstaId && uid.DeviceId == DeviceId;
        }

        public override int GetHashCode()
        {
            // Equal UIDs format to the same string, so the hash agrees with Equals.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Expects exactly one delimiter, and each side is parsed as hex without a 0x prefix, so
        /// "1234:00000001" gives EstaId 0x1234 and DeviceId 1. Non-hex text makes long.Parse throw
        /// a FormatException.
        /// </summary>
        public static RdmUid FromString(string uidString, string delimiter = ":")
        {
            var splits = uidString.Split(delimiter);
            if (splits.Length != 2)
            {
                throw new System.ArgumentException("Invalid UID string: " + uidString);
            }
            var hiString = splits[0];
            var loString = splits[1];
            long estaId = long.Parse(hiString, NumberStyles.HexNumber);
            long devId = long.Parse(loString, NumberStyles.HexNumber);
            var uid = new RdmUid()
            {
                DeviceId = devId,
                EstaId = estaId
            };
            return uid;
        }

        /// <summary>
        /// Reverses GetLong. ESTA comes from the upper 32 bits and the device id from the lower 32,
        /// so device ids of 0x80000000 and up stay positive.
        /// </summary>
        public static RdmUid FromLong(long value)
        {
            int estaId = (int)(value >> 32);
            long devId = value & 0xFFFFFFFF;
            var uid = new RdmUid()
            {
                DeviceId = devId,
                EstaId = estaId
            };
            return uid;
        }

        public static RdmUid FromBytes(byte[] bytes)
        {
            if (bytes.Length != 6)
            {
                throw new System.ArgumentException(string.Format("Not a UD! Expected 6 bytes but got {0}", bytes.Length));
            }
            long estaId = (bytes[0] << 8 | bytes[1]);
            // The top byte is cast to long before the shift, so a device id of 0x80000000 or more
            // stays positive. The smaller shifts stay below the int sign bit.
            long deviceId = ((long)bytes[2] << 24) | (bytes[3] << 16) | (bytes[4] << 8) | (bytes[5]);
            var uid = new RdmUid()
            {
                DeviceId = deviceId,
                EstaId = estaId
            };
            return uid;
        }

    }
}
