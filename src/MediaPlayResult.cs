/*
 * Immutable record pairing an error message with an optional exception.
 */
using System;

namespace ZenriVel.DotNetShared
{
    public sealed record MediaPlayResult(string ErrorMsg, Exception? Exception);
}
