namespace ZenriVel.DotNetShared;

/// <summary>
///     Distinguish the ability to get a location from something having the properties.
/// </summary>
public interface ILatLon
{
    /// <summary>
    /// Null when the location is unknown.
    /// </summary>
    decimal? Latitude { get; }
    decimal? Longitude { get; }
}
