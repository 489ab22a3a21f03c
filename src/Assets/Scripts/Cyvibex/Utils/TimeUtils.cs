using System;

namespace Cyvibex.Utils {
    public static class TimeUtils {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // seconds since 1970-01-01 UTC, now
        public static long EpochSeconds {
            get { return EpochSecondsFromTime(DateTime.UtcNow); }
        }

        // seconds since 1970-01-01 UTC of the given time (a local time is converted to UTC first)
        public static long EpochSecondsFromTime(DateTime time) {
            // A time of Unspecified kind is taken as UTC already.
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            // Fractions are truncated toward zero, so 90.9 s after the epoch gives 90. Times
            // before 1970 give negative values.
            return (long)(utc - epoch).TotalSeconds;
        }
    }
}
