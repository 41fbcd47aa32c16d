/*
 * Row ordering modes used by ISettings.MotionRowOrder; ForegroundBottom is the zero default.
 */
namespace ZenriVel.DotNetShared;

public enum MotionRowOrder
{
    ForegroundBottom,
    ForegroundTop,
    UserOrder
}
