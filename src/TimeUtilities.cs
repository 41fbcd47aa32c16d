/*
 * Turns time spans, dates, times and weekday sets into display text, taking fixed words such as
 * all day, today or every day from the Resources strings. The DateOnly and TimeSpan overloads
 * convert to DateTime and delegate. Date ranges hide years more than 25 from the year the type was
 * first used. Several formatters read the current culture or today's date rather than a passed
 * culture.
 */
using System.Globalization;
using ZenriVel.DotNetShared.Properties;
namespace ZenriVel.DotNetShared;

public static class TimeUtilities
{
    /// <summary>
    /// Picks the largest unit the span reaches, using singular text between one and two of it. For
    /// example, 50 hours has TotalDays 2.08 and gives XDaysAgo with 2, while 90 minutes has
    /// TotalHours 1.5 and gives the singular hour. A negative span passes no test and ends in the
    /// singular second.
    /// </summary>
    public static string ToElapsedTimeString(this TimeSpan timeSpan, CultureInfo culture)
    {
        if (timeSpan.TotalDays >= 2) return string.Format(culture, Resources.XDaysAgo, timeSpan.Days);
        if (timeSpan.TotalDays >= 1) return string.Format(culture, Resources.SingularDayAgo, 1);
        if (timeSpan.TotalHours >= 2) return string.Format(culture, Resources.XHoursAgo, timeSpan.Hours);
        if (timeSpan.TotalHours >= 1) return string.Format(culture, Resources.SingularHourAgo, 1);
        if (timeSpan.TotalMinutes >= 2) return string.Format(culture, Resources.XMinutesAgo, timeSpan.Minutes);
        if (timeSpan.TotalMinutes >= 1) return string.Format(culture, Resources.SingularMinuteAgo, 1);
        if (timeSpan.TotalSeconds >= 2) return string.Format(culture, Resources.XSecondsAgo, timeSpan.Seconds);
        return string.Format(culture, Resources.SingularSecondAgo, 1);
    }

    /// <summary>
    /// https://ux.stackexchange.com/questions/117884/is-there-an-age-at-which-a-year-change-becomes-irrelevant
    /// </summary>
    private static readonly int MinVisibleYear = DateTime.Now.Year - VisibleYearsMax;
    /// <summary>
    /// Computed once at type load: Min is the current year minus 25 and Max is Min plus 50.
    /// VisibleYearsMax is a constant, so its later declaration does not matter.
    /// </summary>
    private static readonly int MaxVisibleYear = MinVisibleYear + VisibleYearsMax * 2;
    private const int VisibleYearsMax = 25;

    /// <summary>
    /// A start counts as missing when it is null or before MinVisibleYear, and an end when it is
    /// null or after MaxVisibleYear. Each missing side prints its own placeholder, and both missing
    /// give one combined text.
    /// </summary>
    public static string FormatDateRange(DateTime? startDate, DateTime? endDate, bool includeDayOfWeek = false)
    {
        bool isStartDateInvalid = startDate == null || startDate.Value.Year < MinVisibleYear;
        bool isEndDateInvalid = endDate == null || endDate.Value.Year > MaxVisibleYear;
        if (isStartDateInvalid && isEndDateInvalid) return Resources.NoStartAndEndDate;
        
        string format = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
        if (!includeDayOfWeek)
        {
            // Strips the weekday from the culture's long date pattern, e.g. dddd, MMMM d, yyyy
            // becomes MMMM d, yyyy.
            format = format.Replace("dddd, ", "").Replace(",dddd", "");
        }

        string startText = Resources.NoStartDate;
        string endText = Resources.NoEndDate;

        if(startDate != null && !isStartDateInvalid) startText = startDate.Value.ToString(format, CultureInfo.CurrentCulture);
        if(endDate != null && !isEndDateInvalid) endText = endDate.Value.ToString(format, CultureInfo.CurrentCulture);
        
        // Equal texts, such as a start and end on the same day, collapse to a single date.
        return startText == endText ? startText : startText + " - " + endText;
    }

    public static string FormatDateRange(DateOnly startDate, DateOnly endDate)
        => FormatDateRange(startDate.ToDateTime(TimeOnly.MinValue), endDate.ToDateTime(TimeOnly.MinValue));

    public static string FormatTimeRange(DateTime startDate, DateTime endDate)
    {
        // All day needs a start at exactly midnight and a gap of at least one whole day, e.g.
        // 00:00 to 00:00 the next day. Anything else prints two short times in the current
        // culture.
        if (startDate.TimeOfDay.TotalSeconds == 0 && (endDate - startDate).Days >= 1)
            return Resources.AllDay;            
        
        return startDate.ToShortTimeString() + " - " + endDate.ToShortTimeString();
    }

    public static string FormatTimeRange(TimeSpan startTime, TimeSpan endTime)
    {
        if (startTime.TotalSeconds == 0 && endTime.TotalHours >= 24)
            return Resources.AllDay;
        
        DateTime today = DateTime.Now;
        DateTime startDate = new DateTime(today.Year, today.Month, today.Day, startTime.Hours, startTime.Minutes, startTime.Seconds);

        // An end of 24 hours or more becomes the next midnight, so 22:00 to 26:00 shows midnight
        // as its end. Today's date only makes the times printable.
        DateTime endDate = endTime.TotalHours < 24
            ? new DateTime(today.Year, today.Month, today.Day, endTime.Hours, endTime.Minutes, endTime.Seconds)
            : today.Date.AddDays(1);

        return FormatTimeRange(startDate, endDate);
    }

    public static string FormatTimeRange(TimeOnly startTime, TimeOnly endTime)
    {
        // Only the exact full span from MinValue to MaxValue counts as all day, so an end of 23:59
        // still prints a range.
        if (startTime == TimeOnly.MinValue && endTime == TimeOnly.MaxValue)
            return Resources.AllDay;
        
        return startTime.ToShortTimeString() + " - " + endTime.ToShortTimeString();
    }
    
    /// <summary>
    /// Format a Date Only within the context of a "Now" date.
    /// The formatted relative time will show "Today", "Tomorrow", "Yesterday" or a "<b>Ddd</b>" (e.g. Thu, Fri, etc.) if the dates are close together.
    /// If the dates are far apart, the month and day are shown instead. 
    /// </summary>
    /// <param name="displayDate">The date to be formatted.</param>
    /// <param name="referenceDate">The date formatted dates will be compared to.</param>
    /// <param name="startDate">The start date. Otherwise, referenceDate is used</param>
    /// <param name="culture">The culture</param>
    public static string FormatRelativeTime(DateTime displayDate, DateTime referenceDate, System.DateTime? startDate, System.Globalization.CultureInfo culture)
    {
        // The difference ignores direction and time of day. The branches below choose a prefix,
        // and a null prefix leaves only the short time.
        var dayDiff = Math.Abs((displayDate.Date - referenceDate.Date).Days);
        string? datePart = null;

        if (dayDiff > 6)
        {
            if (displayDate.Year != referenceDate.Year)
            {
                datePart = displayDate.ToShortDateString();
            }
            else if (displayDate.DayOfYear != (startDate is { } value ? value.DayOfYear : referenceDate.DayOfYear))
            {
                // Same-year dates more than six days away show month and day with a shortened
                // month, e.g. MMMM d becomes MMM d and prints Mar 5. A date on the same day of
                // year as startDate, or referenceDate when there is none, gets no prefix.
                string format = culture.DateTimeFormat.MonthDayPattern;
                format = format.Replace("MMMM", "MMM");
                datePart = displayDate.ToString(format, culture);
            }
        }
        else if (dayDiff == 1)
        {
            // Yesterday or Tomorrow is judged against startDate when one is given, so a date equal
            // to it gets no prefix.
            var baseDate = startDate.HasValue ? startDate.Value.Date : referenceDate.Date;

            if (displayDate.Date < baseDate)
                datePart = Resources.Yesterday;
            else if (displayDate.Date > baseDate)
                datePart = Resources.Tomorrow;
        }
        else if (displayDate.DayOfYear != (startDate.HasValue ? startDate.Value.DayOfYear : referenceDate.DayOfYear))
        {
            // Uses the current culture's abbreviated day name, not the culture parameter.
            datePart = displayDate.ToString("ddd");
        }
        else if (startDate == null)
        {
            // Today appears only without a startDate.
            datePart = Resources.Today;
        }

        if(!string.IsNullOrEmpty(datePart))
        {
            return datePart + " " + displayDate.ToShortTimeString();
        }
        return displayDate.ToShortTimeString();
    }

    public static string FormatTime(DateTime time) => time.ToShortTimeString();

    public static string FormatTime(TimeOnly time) => time.ToShortTimeString();

    public static string FormatTime(TimeSpan time)
    {
        // DateTime has an implied day, TimeSpan can reference days beyond 24h.
        // Keeping a time-only context for now.
        DateTime now = DateTime.Now;
        // 24 hours or more prints as the next midnight. Shorter spans keep only their hour, minute
        // and second, set on today's date.
        if (time.TotalHours >= 24)
            return FormatTime(now.Date.AddDays(1));
        return FormatTime(new DateTime(now.Year, now.Month, now.Day, time.Hours, time.Minutes, time.Seconds));
    }

    /// <summary>
    /// Format a time duration.
    /// For an hour or greater, hh:mm:ss is used. For less than an hour, mm:ss is used.
    /// </summary>
    public static string FormatDuration(TimeSpan duration, CultureInfo culture)
    {
        if (duration.TotalMilliseconds < 0)
            return string.Empty;

        // The hh field holds hours past whole days, so 25 hours prints 01:00:00. Under an hour, 75
        // s gives 01:15. The colons are escaped, as TimeSpan custom formats require.
        return duration.ToString(duration >= TimeSpan.FromHours(1) ? @"hh\:mm\:ss" : @"mm\:ss", culture);
    }

    public static string FormatTimeCode(TimeSpan duration, CultureInfo culture)
    {
        if (duration.TotalMilliseconds < 0)
            return string.Empty;

        return duration.ToString(@"hh\:mm\:ss", culture);
    }

    public static string FormatDate(DateTime time)
    {
        string format = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern.Replace("dddd, ", "").Replace(",dddd", "");
        return time.ToString(format, CultureInfo.CurrentCulture);
    }

    public static string FormatDate(DateOnly time)
    {
        string format = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern.Replace("dddd, ", "").Replace(",dddd", "");
        return time.ToString(format, CultureInfo.CurrentCulture);
    }

    public static string FormatDaysOfWeek(ICollection<DayOfWeek> daysOfWeek, CultureInfo culture)
    {
        if (!daysOfWeek.Any()) return Resources.NoDays;
        
        // A full week is detected from distinct values. The joined list keeps input order and
        // duplicates, e.g. Monday and Wednesday give Mon, Wed.
        if (daysOfWeek.Distinct().Count() == TimeConstants.DaysPerWeek)
            return Resources.EveryDay; // Every day of the week. Don't get cute
        
        var daysAsStrings = daysOfWeek.Select(d => culture.DateTimeFormat.GetAbbreviatedDayName(d));
        return string.Join(", ", daysAsStrings);
    }

    public static string FormatDayOfWeek(DayOfWeek dayOfWeek, bool abbreviatedName, CultureInfo culture)
        => abbreviatedName ? culture.DateTimeFormat.GetAbbreviatedDayName(dayOfWeek) : culture.DateTimeFormat.GetDayName(dayOfWeek);
}
