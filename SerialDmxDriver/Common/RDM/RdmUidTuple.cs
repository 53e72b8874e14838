/*
 * Pairs a lower and an upper UID as a range. GetBytes yields 12 bytes: the lower UID's six
 * big-endian bytes, then the upper's.
 */
using System;

namespace SerialDmxDriver.Common.RDM
{
    public class RdmUidTuple
    {
        public RdmUid LowUid { get; set; }
        public RdmUid HighUid { get; set; }

        public byte[] GetBytes()
        {
            var result = new byte[12];
            Array.Copy(LowUid.GetBytes(), result, 6);
            Array.Copy(HighUid.GetBytes(), 0, result, 6, 6);
            return result;
        }
    }
}
