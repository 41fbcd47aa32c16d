using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Provides utility methods for validating, formatting, and parsing time values in various formats, including support
/// for centiseconds, standard time strings, and human-readable descriptions.
/// </summary>
/// <remarks>The RALLEREXTime class offers static methods to support a range of time value scenarios commonly needed
/// in user interfaces and data processing, such as accepting flexible user input, converting between time units, and
/// displaying durations in a readable format. All methods are static and do not require instantiation. Use this class to
/// centralize time parsing and formatting logic for consistency across your application.</remarks>
[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public static class RALLEREXTime
{
    /// <summary>
    /// Groups: 1 hours (0-23), 2 minutes, 3 seconds, 4 fraction of one or two digits including the
    /// dot. Hours can only appear with minutes.
    /// </summary>
    public const string RegExString = @"^(?:(?:([01]?\d|2[0-3]):)?([0-5]?\d):)?([0-5]?\d)(\.[0-9]{1,2})?$";
    public const string HelpText = "Please enter a valid time value. Here are some examples:\r\n\r\n" +
                                  "0.25  (a quarter second)\r\n" +
                                  "2  (two seconds)\r\n" +
                                  "2.37  (two point three seven seconds)\r\n" +
                                  "15:02.37  (fifteen minutes, two point three seven seconds)\r\n" +
                                  "4:15:02.37  (four hours, fifteen minutes, two point three seven seconds)";

    public static bool IsValid(string testString)
    {
        return Regex.IsMatch(testString, RegExString);
    }

    public static bool TryParse(string testString, out int centiseconds)
    {
        var match = Regex.Match(testString, RegExString);
        // A Regex match always has as many groups as the pattern, even when it fails, so this test
        // is always true; the result comes from match.Success.
        if (match.Groups.Count == 5)
        {
            var hours = match.Groups[1].Length > 0 ? Convert.ToInt32(match.Groups[1].Value) : 0;
            var minutes = match.Groups[2].Length > 0 ? Convert.ToInt32(match.Groups[2].Value) : 0;
            var seconds = match.Groups[3].Length > 0 ? Convert.ToInt32(match.Groups[3].Value) : 0;
            var centi = 0;
            if (match.Groups[4].Length > 0)
            {
                var substring = match.Groups[4].Value;
                // Drops the leading dot.
                substring = substring.Substring(1, substring.Length - 1);
                // One digit means tenths: ".5" becomes "50" centiseconds.
                while (substring.Length < 2)
                {
                    substring += '0';
                }
                centi = Convert.ToInt32(substring);
            }
            // Example: "1:02:03.4" gives ((3600 + 120 + 3) * 100) + 40 = 412340.
            centiseconds = ((((hours * TimeConstants.SecondsOneHour) + (minutes * TimeConstants.SecondsOneMinute) + seconds) * 100) + centi);
        }
        else
        {
            centiseconds = 0;
        }
        return match.Success;
    }

    public static string FormatCSec(int csec)
    {
        // Example: 412340 gives 1:02:03.40; below an hour the hour part is dropped, below a minute
        // the minute part too.
        int rawsec = Math.DivRem(csec, 100, out var centi);
        int min = Math.DivRem(rawsec, 60, out var sec);
        int hours = Math.DivRem(min, 60, out var rawmin);
        if (hours > 0)
        {
            return $"{hours}:{rawmin:00}:{sec:00}.{centi:00}";
        }

        if (rawmin > 0)
        {
            return $"{rawmin}:{sec:00}.{centi:00}";
        }

        return $"{sec}.{centi:00}";
    }

    public static string FormatWordString(int csec)
    {
        int rawsec = Math.DivRem(csec, 100, out var centi);
        int min = Math.DivRem(rawsec, 60, out var sec);
        int hours = Math.DivRem(min, 60, out var rawmin);

        // Zero and negative times are rejected after the split, so the split results go unused in
        // that case.
        if (csec <= 0)
        {
            return "Invalid time!";
        }

        var ret = new List<string>();

        if (hours > 0)
        {
            ret.Add(TextUtils.Pluralize(hours, "hour"));
        }

        if (rawmin > 0)
        {
            ret.Add(TextUtils.Pluralize(rawmin, "minute"));
        }

        // Fractional seconds are always written as "seconds", with no singular form.
        if (centi != 0)
        {
            ret.Add(sec + "." + centi.ToString("00") + " seconds");
        }
        else if (sec != 0 || ret.Count == 0)
        {
            ret.Add(TextUtils.Pluralize(sec, "second"));
        }

        return string.Join(", ", ret);
    }
}
