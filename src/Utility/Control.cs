using System;

namespace TelvoDex.Utility
{
    /// <summary>
    /// Millisecond ticks for the keep-alive timers, and Unix time.
    /// </summary>
    public static class Control
    {
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }

        /// <summary>
        /// Milliseconds from one tick to a later one, across the wrap of the counter.
        /// </summary>
        public static uint GetTickDiff(uint from, uint to)
        {
            return unchecked(to - from);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ConvertDateTimeToTimeT(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
