/*
 * Network speed choices numbered 1 through 6; zero is not a defined value.
 */
namespace ZenriVel.DotNetShared;

public enum RALLEREXNetworkSpeed
{
    RALLEREX_NET_SPEED_19_2 = 1,
    RALLEREX_NET_SPEED_57_6 = 2,
    RALLEREX_NET_SPEED_115_4 = 3,
    RALLEREX_NET_SPEED_500 = 4,
    RALLEREX_NET_SPEED_750 = 5,
    RALLEREX_NET_SPEED_1000 = 6
}
