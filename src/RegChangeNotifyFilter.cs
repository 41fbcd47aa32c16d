/*
 * Flags for kinds of registry change, each a distinct bit so they combine.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.DotNetShared;

// ReSharper disable once InconsistentNaming
[Flags]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum RegChangeNotifyFilter
{
    Key = 1,
    Attribute = 2,
    Value = 4,
    Security = 8,
};
