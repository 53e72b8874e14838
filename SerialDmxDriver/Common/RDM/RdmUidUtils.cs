/*
 * Supplies the null and broadcast UIDs and splits a UID range into halves by working on the packed
 * 48-bit values from GetLong.
 */
namespace SerialDmxDriver.Common.RDM
{
    public class RdmUidUtils
    {
        public static readonly RdmUid BroadcastAllDevicesId = RdmUid.FromString("FFFF:FFFFFFFF");
        public static readonly RdmUid NullId = RdmUid.FromString("0000:00000000");

        /// <summary>
        /// Returns a tuple covering all UID's from NULL up to BROADCAST_ALL
        /// </summary>
        /// <returns></returns>
        public static RdmUidTuple GetFullRangeTuple()
        {
            return new RdmUidTuple
            {
                LowUid = NullId,
                HighUid = BroadcastAllDevicesId
            };
        }

        /// <summary>
        /// The lower half ends at the middle and the upper half starts one past it, so no UID falls
        /// in both. For example, the full range 0 to 0xFFFFFFFFFFFF splits at 0x7FFFFFFFFFFF, so
        /// the upper half starts at 8000:00000000.
        /// </summary>
        public static RdmUidTuple GetLowerHalf(RdmUidTuple tuple)
        {
            long lo = tuple.LowUid.GetLong();
            long hi = tuple.HighUid.GetLong();
            return new RdmUidTuple
            {
                LowUid = RdmUid.FromLong(lo),
                HighUid = RdmUid.FromLong(GetMiddle(lo, hi))
            };
        }

        public static RdmUidTuple GetUpperHalf(RdmUidTuple tuple)
        {
            long lo = tuple.LowUid.GetLong();
            long hi = tuple.HighUid.GetLong();
            return new RdmUidTuple
            {
                LowUid = RdmUid.FromLong(GetMiddle(lo, hi) + 1),
                HighUid = RdmUid.FromLong(hi)
            };
        }

        /// <summary>
        /// Integer division rounds down. When lo equals hi, the middle is lo and the upper half
        /// starts above its own end.
        /// </summary>
        private static long GetMiddle(long lo, long hi)
        {
            return ((hi - lo) / 2) + lo;
        }

    }
}
