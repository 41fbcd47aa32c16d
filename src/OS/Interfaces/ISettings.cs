using System.ComponentModel;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
///     Provides interface to settings singleton.
/// </summary>
[CLSCompliant(false)]
public interface ISettings
{
    /// <summary>
    /// Raised when any setting below changes.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Row ordering used for motion effects.
    /// </summary>
    MotionRowOrder MotionRowOrder { get; set; }
    /// <summary>
    /// Default color for custom bulbs.
    /// </summary>
    SKColor DefaultCustomBulbColor { get; set; }

    /// <summary>
    ///     Theme name
    /// </summary>
    string ThemeName { get; set; }

    /// <summary>
    ///     Theme accent
    /// </summary>
    string ThemeAccent { get; set; }

    /// <summary>
    ///     Use accelerated graphics
    /// </summary>
    bool UseAcceleratedGraphics { get; set; }

    /// <summary>
    ///     Minimum log level
    /// </summary>
    LogLevel MinLogLevel { get; set; }

    /// <summary>
    ///     Major upgrade new version announcement
    /// </summary>
    string LastUpdateDisplayed { get; set; }
}
