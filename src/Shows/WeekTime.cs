/*
 * Holds a moment within a week as one count of seconds, TimeVal, counted from Sunday 00:00:00,
 * plus the day, hour, minute and second derived from it. The int constructor splits a count into
 * parts, and the day-based constructor rebuilds the count from parts. Arithmetic and range checks
 * all work on TimeVal, wrapping past Saturday back to Sunday.
 */
using System;

namespace ZenriVel.DotNetShared.Shows
{
    /// <summary>
    /// The legacy week time type, converted to a C# struct for convenience
    /// </summary>
    public readonly struct WeekTime : IComparable<WeekTime>
    {

        public WeekTime(string text) : this((int)Serialize.LongFromText(text)) { }
        public WeekTime(int timeValue)
        {
            // Adding one SecondsOneWeek before the modulo lets negative inputs down to minus one
            // week wrap forward, so MinusDuration past Sunday midnight lands late on Saturday.
            TimeVal = (timeValue + TimeConstants.SecondsOneWeek) % TimeConstants.SecondsOneWeek;

            Day = (DayOfWeek)(TimeVal / TimeConstants.SecondsOneDay);
            int dayTime = TimeVal % TimeConstants.SecondsOneDay;

            Hour = dayTime / TimeConstants.SecondsOneHour;
            int hourTime = dayTime % TimeConstants.SecondsOneHour;

            Minute = hourTime / TimeConstants.SecondsOneMinute;
            Second = hourTime % TimeConstants.SecondsOneMinute;
        }

        public WeekTime(DayOfWeek day, int hour, int minute, int second)
        {
            // Day wraps like TimeVal, but hour, minute and second are clamped, not carried: minute
            // 75 becomes 59 rather than adding an hour.
            Day = (DayOfWeek)(((int)day + TimeConstants.DaysPerWeek) % TimeConstants.DaysPerWeek);
            Hour = Math.Clamp(hour, 0, 23);
            Minute = Math.Clamp(minute, 0, 59);
            Second = Math.Clamp(second, 0, 59);

            TimeVal = (int)Day * TimeConstants.SecondsOneDay + Hour * TimeConstants.SecondsOneHour + Minute * TimeConstants.SecondsOneMinute + Second;
        }

        public WeekTime(DateTime date) : this(date.DayOfWeek, date.Hour, date.Minute, date.Second)
        {
        }

        /// <summary>
        /// A combination of the <see cref="Day"/>, <see cref="Hour"/>, <see cref="Minute"/>, and <see cref="Second"/> properties
        /// The max value is 604799 results in "Saturday 11:59:59 PM"
        /// </summary>
        public int TimeVal { get; }
        /// <summary>
        /// The day of the week
        /// </summary>
        public DayOfWeek Day { get; }
        /// <summary>
        /// An hour
        /// </summary>
        public int Hour { get; }
        /// <summary>
        /// A Minute
        /// </summary>
        public int Minute { get; }
        /// <summary>
        /// A second
        /// </summary>
        public int Second { get; }


        public string LocalDayOfWeek => System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(Day);
        /// <summary>
        /// Today's date only carries the time; "T" is the current culture's long time pattern.
        /// </summary>
        public string LocalTime
        {
            get
            {
                var now = DateTime.Now;
                var d = new DateTime(now.Year, now.Month, now.Day, Hour, Minute, Second);
                return d.ToString("T");
            }
        }

        /// <summary>
        /// Seconds since midnight of Day; Monday 01:00:30 gives 3630.
        /// </summary>
        public int DaySecond => TimeVal - (int)Day * TimeConstants.SecondsOneDay;

        public string ToText() => Serialize.LongToText(TimeVal);


        /// <summary>
        /// Between is strict, BetweenEquals inclusive and InRange half-open. If lower is before
        /// upper, the plain interval applies, and equal bounds count as the whole week. If lower is
        /// after upper, the range wraps round the week end, so Sunday 01:00 lies between Saturday
        /// 22:00 and Sunday 02:00.
        /// </summary>
        public bool Between(WeekTime lowerBound, WeekTime upperBound) => lowerBound.TimeVal < upperBound.TimeVal ? (lowerBound.TimeVal < TimeVal && TimeVal < upperBound.TimeVal) : ((lowerBound.TimeVal <= upperBound.TimeVal) || (TimeVal > lowerBound.TimeVal || TimeVal < upperBound.TimeVal));
        public bool BetweenEquals(WeekTime lowerBound, WeekTime upperBound) => lowerBound.TimeVal < upperBound.TimeVal ? (lowerBound.TimeVal <= TimeVal && TimeVal <= upperBound.TimeVal) : ((lowerBound.TimeVal <= upperBound.TimeVal) || (TimeVal >= lowerBound.TimeVal || TimeVal <= upperBound.TimeVal));
        public bool InRange(WeekTime lowerBound, WeekTime upperBound) => lowerBound.TimeVal < upperBound.TimeVal ? (lowerBound.TimeVal <= TimeVal && TimeVal < upperBound.TimeVal) : ((lowerBound.TimeVal <= upperBound.TimeVal) || (TimeVal >= lowerBound.TimeVal || TimeVal < upperBound.TimeVal));

        public bool Equals(WeekTime otherTime) => TimeVal == otherTime.TimeVal;

        public WeekTime PlusDuration(int duration) => new(TimeVal + duration);
        public WeekTime MinusDuration(int duration) => new(TimeVal - duration);

        /// <summary>
        /// Forward distance from otherTime, wrapped to a non-negative count: from Saturday 23:00 to
        /// Sunday 01:00 it is two hours, not minus six days.
        /// </summary>
        public int Minus(WeekTime otherTime) => (TimeVal - otherTime.TimeVal + TimeConstants.SecondsOneWeek) % TimeConstants.SecondsOneWeek;

        /// <summary>
        /// No padding or separators: Monday 9:05:00 gives Mon950.
        /// </summary>
        public override string ToString() => Day.ToString().Substring(0, 3) + Hour.ToString() + Minute.ToString() + Second.ToString();

        public string DayTimeToString()
        {
            // 12-hour clock: hour 0 is 12 AM and hour 12 is 12 PM, so 13:05:09 gives 1:05:09 PM.
            var hr = (Hour == 0 || Hour == 12) ? 12 : Hour % 12;
            string sHour = hr.ToString("0");
            string sMin = Minute.ToString("00");
            string sSec = Second.ToString("00");
            string sAMPM = Hour / 12 == 0 ? "AM" : "PM";
            return sHour + ":" + sMin + ":" + sSec + " " + sAMPM;
        }


        /// <summary>
        /// Get the DateTime of this date for the current week using the supplied reference date.
        /// </summary>
        /// <param name="referenceDate">Supply a reference date for the week</param>
        /// <returns>The DateTime for the current week's date.</returns>
        public DateTime ToDate(DateTime referenceDate)
        {
            // The offset may be negative, so the result falls in the Sunday-to-Saturday week that
            // holds referenceDate: Monday with a Wednesday reference is two days earlier.
            int dayOffset = (int)Day - (int)referenceDate.DayOfWeek;
            var offsetTime = new TimeSpan(dayOffset, Hour, Minute, Second);
            return referenceDate.Date + offsetTime;
        }

        public int CompareTo(WeekTime other)
        {
            return TimeVal.CompareTo(other.TimeVal);
        }
    }
}
