namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     RALLEREX or DMX
/// </summary>
public enum LoaderRALLEREXOrDMX
{
    /// <summary>
    /// The numbers are file codes, so they are not sequential; negative values are never written as
    /// network types.
    /// </summary>
    LoaderNetworkIsRALLEREX = 1, //normal RALLEREX network
    LoaderNetworkIsDMX = 7, //normal DMX channel
    LoaderNetworkIsEnhancedRALLEREX = 8, //RALLEREX controller set to enhanced mode
    LoaderNetworkIsBothLORENH = 9, //RALLEREX controller set to handle both RALLEREX and ELOR
    LoaderNetworkUndefined = -1,
    LoaderNetworkUseRALLEREXOrDMX = -2
}
