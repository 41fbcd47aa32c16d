namespace ZenriVel.DotNetShared.RALLEREX.Hardware.NetworkControllers;

/// <summary>
/// Identifies a COM port by its number; two ids are equal when their numbers are.
/// </summary>
public sealed record ComPortId(byte PortNumber);
