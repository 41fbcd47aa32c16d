/*
 * Represents one RALLEREX or DMX channel address, or a bare device type, as an immutable value
 * whose equality, hash and sort order all depend on its device type. RALLEREX channels are told
 * apart by network, unit and circuit, DMX channels by network and circuit, and any other type by
 * the type alone. ChannelRangeClass expands a start circuit and a count into consecutive
 * ChannelSettings. Both ChannelSettings constructors normalise the unit and cache the hash the
 * same way, so a channel built from a ChannelStruct matches one built from its fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Immutable description of consecutive circuits on one network and unit; it stores the range
    /// and builds channels only when enumerated.
    /// </summary>
    public class ChannelRangeClass
    {
        public ChannelRangeClass(RALLEREXDeviceType newDevType, int newNetNum, byte newUnitNum, short newCircuitStart,
            short circuitCount)
        {
            DeviceType = newDevType;
            NetworkNumber = newNetNum;
            UnitNumber = newUnitNum;
            CircuitStart = newCircuitStart;
            CircuitCount = circuitCount;
        }

        public short CircuitCount { get; }
        public short CircuitStart { get; }
        public RALLEREXDeviceType DeviceType { get; }
        public int NetworkNumber { get; }
        public byte UnitNumber { get; }

        public IEnumerable<ChannelSettings> GetChannels()
        {
            // Each enumeration makes new ChannelSettings objects, counting up by one from
            // CircuitStart; a CircuitCount of 0 or less yields none, and start 10 with count 3
            // yields circuits 10, 11 and 12.
            var circuit = CircuitStart;
            for (var i = 0; i < CircuitCount; i++)
            {
                yield return new ChannelSettings(DeviceType, NetworkNumber, UnitNumber, circuit);
                circuit++;
            }
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class ChannelSettings : IComparable, IComparable<ChannelSettings>, IEquatable<ChannelSettings>,
        IEquatable<ChannelStruct>
    {
        /// <summary>
        /// Has type None, so by Equals and == it matches every None channel, not only this
        /// instance.
        /// </summary>
        public static readonly ChannelSettings Empty =
            new ChannelSettings(RALLEREXDeviceType.None, 0, 0, 0);

        /// <summary>
        /// Computed once in the constructor, which is possible because every field it depends on is
        /// read-only.
        /// </summary>
        private readonly int hashCode;

        public ChannelSettings(RALLEREXDeviceType deviceType, int network, byte unit, short circuit)
        {
            DeviceType = deviceType;
            NetworkNumber = network;
            // Unit is forced to 0 for non-RALLEREX types so equality and hashing ignore it there.
            UnitNumber = deviceType == RALLEREXDeviceType.RALLEREX ? unit : (byte)0;
            Circuit = circuit;
            // For RALLEREX the network sits above the unit byte: network 2, unit 0x05 gives 0x205;
            // other types use the network alone.
            var deviceModifier = DeviceType == RALLEREXDeviceType.RALLEREX ? ((NetworkNumber << 8) | UnitNumber) : NetworkNumber;
            // Circuits above 1023 or networks beyond the shifted width overlap other fields, so
            // distinct channels may share a hash; Equals still separates them. Other types hash
            // by type alone, as Equals compares nothing else for them.
            hashCode = DeviceType is RALLEREXDeviceType.RALLEREX or RALLEREXDeviceType.DMX ? (((int)DeviceType << 14) ^ deviceModifier) << 10 ^ Circuit : (int)DeviceType << 24;
        }

        /// <summary>
        /// Repeats the other constructor's unit normalisation and hash formula, so equal channels
        /// hash the same whichever constructor built them.
        /// </summary>
        public ChannelSettings(ChannelStruct channel)
        {
            DeviceType = channel.DeviceType;
            NetworkNumber = channel.NetworkNumber;
            UnitNumber = channel.DeviceType == RALLEREXDeviceType.RALLEREX ? channel.UnitNumber : (byte)0;
            Circuit = channel.Circuit;
            var deviceModifier = DeviceType == RALLEREXDeviceType.RALLEREX ? ((NetworkNumber << 8) | UnitNumber) : NetworkNumber;
            hashCode = DeviceType is RALLEREXDeviceType.RALLEREX or RALLEREXDeviceType.DMX ? (((int)DeviceType << 14) ^ deviceModifier) << 10 ^ Circuit : (int)DeviceType << 24;
        }

        public RALLEREXDeviceType DeviceType { get; }
        public int NetworkNumber { get; }
        public byte UnitNumber { get; }
        public short Circuit { get; }

        /// <summary>
        /// True when this is the next circuit after compare on the same type, network and unit;
        /// circuit 5 follows 4, but circuit 1 of one unit does not follow the last circuit of the
        /// unit before it.
        /// </summary>
        public bool Follows(ChannelSettings compare)
        {
            return DeviceType == compare.DeviceType && NetworkNumber == compare.NetworkNumber &&
                   UnitNumber == compare.UnitNumber && Circuit == compare.Circuit + 1;
        }

        public int CompareTo(object obj)
        {
            // A null object sorts before any channel, and any object that is not a ChannelSettings
            // compares as equal with 0.
            if (obj == null)
                return 1;

            var otherChannel = obj as ChannelSettings;
            if (otherChannel != null)
                return CompareTo(otherChannel);
            return 0;
        }

        public int CompareTo(ChannelSettings? other)
        {
            if (other == null)
                return 1;

            // Sorting goes by type, then network, then unit for RALLEREX, then circuit; RALLEREX
            // network 1 unit 02 circuit 9 sorts before network 1 unit 03 circuit 1.
            var result = DeviceType.CompareTo(other.DeviceType);
            // None channels stop after the device type, so all of them sort together.
            if (result != 0 || DeviceType == RALLEREXDeviceType.None)
                return result;

            result = NetworkNumber.CompareTo(other.NetworkNumber);
            if (result != 0)
                return result;

            result = UnitNumber.CompareTo(other.UnitNumber);
            // Unit order only counts for RALLEREX; for other types the unit is always 0 anyway.
            if (result != 0 && DeviceType == RALLEREXDeviceType.RALLEREX)
                return result;

            return Circuit.CompareTo(other.Circuit);
        }

        /// <summary>
        /// Formatting is left to the caller's handler, which receives the device type as its int
        /// value along with the other three fields.
        /// </summary>
        public string ChannelString(TextUtils.Channel2StringHandler channelStringFunc)
        {
            return channelStringFunc((int)DeviceType, NetworkNumber, UnitNumber, Circuit);
        }

        public override string ToString()
        {
            switch (DeviceType)
            {
                case RALLEREXDeviceType.RALLEREX:
                    // The network is shown by the name NetworkPreferences gives for it, and the
                    // unit as two hex digits, so unit 10 prints as 0A.
                    var netName = NetworkPreferences.Instance.GetRallerexNetName(NetworkNumber);
                    var unitStr = UnitNumber.ToString("X2");
                    return "RALLEREX: " + netName + ", unit " + unitStr + ", circuit " + Circuit;
                case RALLEREXDeviceType.DMX:
                    return "DMX: univ " + NetworkNumber + ", channel " + Circuit;
                default:
                    return DeviceType.ToString();
            }
        }

        public bool Equals(ChannelSettings? other)
        {
            if (other == null || DeviceType != other.DeviceType)
                return false;

            // Channels of any type other than RALLEREX or DMX are equal once their types match,
            // ignoring network and circuit.
            return DeviceType switch
            {
                RALLEREXDeviceType.RALLEREX => NetworkNumber == other.NetworkNumber && UnitNumber == other.UnitNumber &&
                                     Circuit == other.Circuit,
                RALLEREXDeviceType.DMX => NetworkNumber == other.NetworkNumber && Circuit == other.Circuit,
                _ => true
            };
        }

        /// <summary>
        /// Uses the same per-type rules against a struct; the struct's unit is compared only for
        /// RALLEREX.
        /// </summary>
        public bool Equals(ChannelStruct other)
        {
            if (DeviceType != other.DeviceType)
                return false;

            return DeviceType switch
            {
                RALLEREXDeviceType.RALLEREX => NetworkNumber == other.NetworkNumber && UnitNumber == other.UnitNumber &&
                                     Circuit == other.Circuit,
                RALLEREXDeviceType.DMX => NetworkNumber == other.NetworkNumber && Circuit == other.Circuit,
                _ => true
            };
        }

        public override bool Equals(object? obj)
        {
            // Only another ChannelSettings can match; a boxed ChannelStruct becomes null through
            // as and so compares unequal.
            return Equals(obj as ChannelSettings);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public static bool operator ==(ChannelSettings? left, ChannelSettings? right)
        {
            // Two nulls are equal and null never equals a channel; otherwise the per-type Equals
            // decides.
            if(left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(ChannelSettings? left, ChannelSettings? right)
        {
            return !(left == right);
        }

        public static bool operator <(ChannelSettings? left, ChannelSettings? right)
        {
            // These operators treat null as smallest: null is below every channel, null <=
            // anything holds, null > anything is false, and null >= holds only against null.
            return left is null ? right is not null : left.CompareTo(right) < 0;
        }

        public static bool operator <=(ChannelSettings? left, ChannelSettings? right)
        {
            return left is null || left.CompareTo(right) <= 0;
        }

        public static bool operator >(ChannelSettings? left, ChannelSettings? right)
        {
            return left is not null && left.CompareTo(right) > 0;
        }

        public static bool operator >=(ChannelSettings? left, ChannelSettings? right)
        {
            return left is null ? right is null : left.CompareTo(right) >= 0;
        }
    }
}
