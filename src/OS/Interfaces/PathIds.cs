/*
 * Keys passed to GetDirectory on ILORPath and IPostInstall to pick a folder. Values are implicit
 * from 0 in declaration order, so inserting a member shifts the values of every member after it.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
///     Path ids.
/// </summary>
[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum PathIds
{
    App,
    UserData,
    Audio,
    Clipboards,
    CommonData,
    Hardware,
    Hardware_DimmingCurves,
    ImportExport,
    KeyMaps,
    Logs,
    RALLEREXInternal,
    RALLEREXInternal_CanonicalAudio,
    RALLEREXInternal_Downloads,
    RALLEREXInternal_SSTemp,
    Network,
    Network_SavedConfigurations,
    Plugins,
    Plugins_DimmingCurves,
    Sequences,
    SuperStar,
    SuperStar_Clipboards,
    SuperStar_Fonts,
    SuperStar_Sequences
}
