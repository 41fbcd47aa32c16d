/*
 * Checks the time text helpers against fixed inputs. RALLEREXTime turns h:mm:ss.cc text into whole
 * centiseconds and back into digit and word forms, a TimeSpan extension words elapsed time, and
 * TimeUtilities formats ranges, relative days, durations and weekday sets. Expected text uses the
 * invariant culture or the same ToShortTimeString calls, so no assert depends on the machine's
 * culture.
 */
using System.Globalization;

namespace ZenriVel.DotNetShared.Tests;

public class TimeTextTests
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    [Fact]
    public void TimeTextJobParsesFormatsAndDescribes()
    {
        // One hour, two minutes and 3.4 seconds give 360000 + 12000 + 340 = 372340 centiseconds,
        // and formatting pads the fraction back to two digits.
        Assert.True(RALLEREXTime.TryParse("1:02:03.4", out var centiseconds));
        Assert.Equal(372340, centiseconds);
        Assert.Equal("1:02:03.40", RALLEREXTime.FormatCSec(centiseconds));
        Assert.Equal("1 hour, 2 minutes, 3.40 seconds", RALLEREXTime.FormatWordString(centiseconds));
        Assert.True(RALLEREXTime.TryParse("2.37", out centiseconds));
        Assert.Equal(237, centiseconds);
        Assert.Equal("2.37", RALLEREXTime.FormatCSec(237));
        // 90237 centiseconds are 902.37 seconds, which is 15 whole minutes and 2.37 seconds; as
        // with 237, leading zero units are dropped.
        Assert.Equal("15:02.37", RALLEREXTime.FormatCSec(90237));
        Assert.Equal("1 minute", RALLEREXTime.FormatWordString(6000));
        Assert.True(RALLEREXTime.IsValid("59"));

        // Only whole units are kept: 80 hours are 3.33 days and read as 3 days, 90 minutes as 1
        // hour, 150 seconds as 2 minutes.
        Assert.Equal("3 days ago", TimeSpan.FromHours(80).ToElapsedTimeString(Invariant));
        Assert.Equal("1 hour ago", TimeSpan.FromMinutes(90).ToElapsedTimeString(Invariant));
        Assert.Equal("2 minutes ago", TimeSpan.FromSeconds(150).ToElapsedTimeString(Invariant));

        // A time other than midnight lets the tests tell a full-day range from an ordinary one.
        var day = new DateTime(2026, 12, 14, 18, 30, 0);
        Assert.Equal(Resources("AllDay"), TimeUtilities.FormatTimeRange(day.Date, day.Date.AddDays(1)));
        Assert.Equal(Resources("AllDay"), TimeUtilities.FormatTimeRange(TimeOnly.MinValue, TimeOnly.MaxValue));
        Assert.Equal(Resources("AllDay"), TimeUtilities.FormatTimeRange(TimeSpan.Zero, TimeSpan.FromHours(24)));
        Assert.Equal(day.ToShortTimeString() + " - " + day.AddHours(1).ToShortTimeString(), TimeUtilities.FormatTimeRange(day, day.AddHours(1)));
        // The second argument is the reference moment: a value one day before it reads as
        // Yesterday, one day after as Tomorrow, three days away as the short weekday name.
        Assert.Equal("Yesterday " + day.ToShortTimeString(), TimeUtilities.FormatRelativeTime(day, day.AddDays(1), null, Invariant));
        Assert.Equal("Tomorrow " + day.ToShortTimeString(), TimeUtilities.FormatRelativeTime(day, day.AddDays(-1), null, Invariant));
        Assert.Equal("Today " + day.ToShortTimeString(), TimeUtilities.FormatRelativeTime(day, day, null, Invariant));
        Assert.Equal(day.ToString("ddd") + " " + day.ToShortTimeString(), TimeUtilities.FormatRelativeTime(day, day.AddDays(3), null, Invariant));

        Assert.Equal("No start or end date", TimeUtilities.FormatDateRange(null, null));
        Assert.StartsWith("No start date - ", TimeUtilities.FormatDateRange(null, day));
        // A year-9999 end is shown as open-ended.
        Assert.EndsWith(" - No end date", TimeUtilities.FormatDateRange(day, new DateTime(9999, 1, 1)));
        Assert.Equal(TimeUtilities.FormatDate(day), TimeUtilities.FormatDateRange(DateOnly.FromDateTime(day), DateOnly.FromDateTime(day)));

        Assert.Equal("01:02:03", TimeUtilities.FormatDuration(new TimeSpan(1, 2, 3), Invariant));
        Assert.Equal("59:05", TimeUtilities.FormatDuration(new TimeSpan(0, 59, 5), Invariant));
        // Durations under an hour drop the hours field, and a negative one gives empty text.
        Assert.Equal("", TimeUtilities.FormatDuration(TimeSpan.FromSeconds(-1), Invariant));
        Assert.Equal("Sun, Sat", TimeUtilities.FormatDaysOfWeek([DayOfWeek.Sunday, DayOfWeek.Saturday], Invariant));
        Assert.Equal("Monday", TimeUtilities.FormatDayOfWeek(DayOfWeek.Monday, false, Invariant));
    }

    [Theory]
    [InlineData("")]
    [InlineData("24:00:00")]
    [InlineData("1:60")]
    [InlineData("2.375")]
    [InlineData("1:2:3:4")]
    [InlineData("abc")]
    public void TryParseRefusesInvalidTextWithZero(string text)
    {
        // Each input breaks one rule: empty text, 24 hours, sixty seconds, three decimals, four
        // fields or no digits; the out value must still be zero.
        Assert.False(RALLEREXTime.TryParse(text, out var centiseconds));
        Assert.Equal(0, centiseconds);
        Assert.False(RALLEREXTime.IsValid(text));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(-100)]
    public void FormatWordStringCallsZeroAndNegativeInvalid(int centiseconds)
    {
        Assert.Equal("Invalid time!", RALLEREXTime.FormatWordString(centiseconds));
    }

    [Theory]
    [InlineData(25 * 60, "1 day ago")]
    [InlineData(2 * 60 + 5, "2 hours ago")]
    [InlineData(1, "1 minute ago")]
    [InlineData(0, "1 second ago")]
    [InlineData(-5, "1 second ago")]
    public void ElapsedTimeUsesSingularBelowTwoOfAUnit(int minutes, string expected)
    {
        // Counts under two use the singular, and zero or negative spans fall back to 1 second;
        // 1500 minutes are 25 hours and read as 1 day.
        Assert.Equal(expected, TimeSpan.FromMinutes(minutes).ToElapsedTimeString(Invariant));
    }

    [Fact]
    public void DaysOfWeekNamesEmptyAndFullSets()
    {
        Assert.Equal("No days", TimeUtilities.FormatDaysOfWeek([], Invariant));
        // All seven days plus a repeated Monday still read as every day, so duplicates do not
        // count twice.
        Assert.Equal("Every day", TimeUtilities.FormatDaysOfWeek([.. Enum.GetValues<DayOfWeek>(), DayOfWeek.Monday], Invariant));
    }

    private static string Resources(string name) => Properties.Resources.ResourceManager.GetString(name)!;
}
