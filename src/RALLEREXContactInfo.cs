/*
 * Holds a contact phone number as a compile-time constant, which gets copied into callers when
 * they build.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared;

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public static class RALLEREXContactInfo
{
    public const string PhoneNumber = "555-010-0100";
}
