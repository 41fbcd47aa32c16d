/*
 * Defines compile-time integer constants for seconds per minute, hour, day and week, and days per
 * week.
 */
namespace ZenriVel.DotNetShared
{
    public class TimeConstants
    {
        public const int SecondsOneMinute = 60;
        public const int SecondsOneHour = 60 * 60;
        public const int SecondsOneDay = 60 * 60 * 24;
        /// <summary>
        /// Equals 604800 seconds.
        /// </summary>
        public const int SecondsOneWeek = 60 * 60 * 24 * 7;
        public const int DaysPerWeek = 7;
    }
}
