using System;
using System.Globalization;

namespace RalleRa
{
    public static class StringExtension
    {
        private static readonly string[] DateTimeFormats = { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd" };
        private static readonly string[] SpeedUnits = { "bps", "Kbps", "Mbps", "Gbps", "Tbps" };

        /// <summary>
        /// string.Format with the arguments; with none (or null) the text is returned as it is, so
        /// braces in a plain message are kept.
        /// </summary>
        public static string Format(this string fmt, params object[] args)
        {
            if (args == null || args.Length == 0) return fmt;
            return string.Format(fmt, args);
        }

        /// <summary>
        /// Reads a time stamp such as "20240131235959" (or any text DateTime can parse);
        /// DateTime.MinValue when it is not one.
        /// </summary>
        public static DateTime StringToDateTime(this string s)
        {
            if (DateTime.TryParseExact(s, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)) return time;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)) return time;
            return DateTime.MinValue;
        }

        public static int ToInt(this Enum e) => Convert.ToInt32(e);

        public static string FormatBytes(long bytes) => FileExtension.GetFileSize(bytes);

        /// <summary>
        /// A link speed in bits per second as text in steps of 1000, e.g. 1000000000 gives "1 Gbps".
        /// </summary>
        public static string GetSpeed(long bitsPerSec)
        {
            double speed = bitsPerSec;
            int unit = 0;
            while (speed >= 1000 && unit < SpeedUnits.Length - 1)
            {
                speed /= 1000;
                unit++;
            }
            return $"{speed:0.##} {SpeedUnits[unit]}";
        }
    }
}
