namespace ZenriVel.DotNetShared;

/// <summary>
/// Sunrise and sunset by the NOAA solar equations (official zenith 90.833°).
/// </summary>
public static class SolarCalc
{
    /// <summary>
    /// Local sunrise and sunset of the date at the location (degrees, north and east positive).
    /// Where the sun does not set the day runs noon ± 12 h; where it does not rise both are solar noon.
    /// </summary>
    public static void SunriseSunset(DateOnly date, double lat, double lon, out DateTime sunrise, out DateTime sunset)
    {
        // Julian centuries since J2000 at the location's approximate solar noon.
        var t = (date.DayNumber + 1721425.5 + 0.5 - lon / 360 - 2451545) / 36525;
        var l0 = (280.46646 + t * (36000.76983 + t * 0.0003032)) % 360;
        var m = 357.52911 + t * (35999.05029 - 0.0001537 * t);
        var e = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);
        var c = Sin(m) * (1.914602 - t * (0.004817 + 0.000014 * t)) + Sin(2 * m) * (0.019993 - 0.000101 * t) + Sin(3 * m) * 0.000289;
        var omega = 125.04 - 1934.136 * t;
        var lambda = l0 + c - 0.00569 - 0.00478 * Sin(omega);
        var epsilon = 23 + (26 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60) / 60 + 0.00256 * Cos(omega);
        var declination = Math.Asin(Sin(epsilon) * Sin(lambda));
        var y = Math.Pow(Math.Tan(epsilon * Math.PI / 360), 2);
        var equationOfTime = 4 * (y * Sin(2 * l0) - 2 * e * Sin(m) + 4 * e * y * Sin(m) * Cos(2 * l0)
            - 0.5 * y * y * Sin(4 * l0) - 1.25 * e * e * Sin(2 * m)) * 180 / Math.PI;
        var cosHourAngle = Cos(90.833) / (Cos(lat) * Math.Cos(declination)) - Math.Tan(lat * Math.PI / 180) * Math.Tan(declination);
        var hourAngle = Math.Acos(Math.Clamp(cosHourAngle, -1, 1)) * 180 / Math.PI;

        var noonUtc = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc).AddMinutes(720 - 4 * lon - equationOfTime);
        sunrise = noonUtc.AddMinutes(-4 * hourAngle).ToLocalTime();
        sunset = noonUtc.AddMinutes(4 * hourAngle).ToLocalTime();
    }

    private static double Sin(double degrees) => Math.Sin(degrees * Math.PI / 180);

    private static double Cos(double degrees) => Math.Cos(degrees * Math.PI / 180);
}
