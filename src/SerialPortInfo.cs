using System.Diagnostics;

namespace ZenriVel.DotNetShared;

[DebuggerDisplay( "{Name}" )]
public sealed class SerialPortInfo
{
    public SerialPortInfo( int number, string name, RALLEREXNetworkSpeed maxSpeed, bool isAttached, string usedBy, bool isCurrent )
    {
        PortNumber = number;
        Name = name;
        MaxSpeed = maxSpeed;
        IsAttached = isAttached;
        UsedBy = usedBy;
        // The port counts as in use whenever usedBy is not empty.
        InUse = !string.IsNullOrEmpty( usedBy );
        IsCurrent = isCurrent;
        // The current port stays selectable even while it is in use, since it is this instance's
        // own port.
        IsAvailable = isCurrent || !InUse;
        NameAndUse = InUse ? name + " - " + usedBy : name;
    }

    // properties are initialized in the constructor
    public int PortNumber { get; }

    // properties are initialized in the constructor
    public string Name { get; }

    // properties are initialized in the constructor
    public string NameAndUse { get; }

    // properties are initialized in the constructor
    public bool IsAttached { get; }

    // properties are initialized in the constructor
    public RALLEREXNetworkSpeed MaxSpeed { get; }

    // properties are initialized in the constructor
    public string? UsedBy { get; }

    // properties are initialized in the constructor
    public bool InUse { get; }

    // properties are initialized in the constructor
    public bool IsCurrent { get; }

    // properties are initialized in the constructor
    public bool IsAvailable
    {
        get;
    }

    /// <summary>
    /// Only the port number is compared, and GetHashCode uses the same value so it stays consistent
    /// with Equals.
    /// </summary>
    public override bool Equals( object? obj )
       => PortNumber == ( obj as SerialPortInfo )?.PortNumber;

    public override int GetHashCode()
       => PortNumber.GetHashCode();
}
