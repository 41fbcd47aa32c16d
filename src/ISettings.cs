/*
 * User settings contract covering telemetry, waveform and spectrogram colors, motion row order and
 * a default bulb color, with PropertyChanged for change notification.
 */
using System.ComponentModel;
using SkiaSharp;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Marked as not CLS-compliant, so languages limited to the CLS may not be able to use every
/// member.
/// </summary>
[CLSCompliant(false)]
public interface ISettings
{
    TelemetryOptions TelemetryOption { get; set; }
    SKColor CustomBackColor { get; }
    SKColor CustomForeColor { get; }
    SKColor CustomMarkerColor { get; }
    MotionRowOrder MotionRowOrder { get; set; }
    string SpectrogramColorScheme { get; }
    bool UseSpectrogramColors { get; }
    SKColor DefaultCustomBulbColor { get; set; }
    bool ForcePostInstallUpdate { get; set; }

    event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The wave colors and spectrogram options have getters only, so this single call is how they
    /// are set, all together.
    /// </summary>
    public void SaveWaveColors(SKColor foreColor, SKColor backColor, SKColor markerColor, bool useSpecColors, string specColorScheme);
}
