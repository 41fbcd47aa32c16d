/*
 * Holds the same four channel fields as ChannelSettings in a mutable value type that can be parsed
 * from a fixed-width digit string, stepped forward through circuits and units, checked against
 * configured limits and turned into a ChannelSettings. Equality and hashing follow the same
 * per-type rules as ChannelSettings, so the two stay comparable through
 * ChannelSettings.Equals(ChannelStruct). Because it is a struct with setters, the Incr methods
 * change only the copy they are called on.
 */
using System;

namespace ZenriVel.DotNetShared
{
    public struct ChannelStruct : IEquatable<ChannelStruct>
    {
        /// <summary>
        /// Unlike the three-argument constructor, this one keeps unit 1 for every type, including
        /// DMX and others.
        /// </summary>
        public ChannelStruct(RALLEREXDeviceType deviceType)
        {
            DeviceType = deviceType;
            // Default start point: RALLEREX network 0, DMX universe 1, unit and circuit 1.
            NetworkNumber = (deviceType == RALLEREXDeviceType.RALLEREX ? 0 : 1);
            UnitNumber = 1;
            Circuit = 1;
        }

        public ChannelStruct(RALLEREXDeviceType deviceType, int network, byte unit)
        {
            DeviceType = deviceType;
            NetworkNumber = network;
            // Unit is dropped for non-RALLEREX types to match ChannelSettings.
            UnitNumber = deviceType == RALLEREXDeviceType.RALLEREX ? unit : (byte)0;
            Circuit = 1;
        }

        public RALLEREXDeviceType DeviceType { get; set; }
        public int NetworkNumber { get; set; }
        public byte UnitNumber { get; set; }
        public short Circuit { get; set; }

        public static ChannelStruct FromChannelString(string channelString)
        {
            // The string is read as fixed-width decimal fields: one digit of type, then three each
            // of network, unit and circuit, so "1002005017" gives type 1, network 2, unit 5,
            // circuit 17. Strings shorter than ten characters make Substring throw, non-digit
            // fields make Convert throw FormatException, and characters past the tenth are
            // ignored. The unit passes through the constructor, so it is zeroed unless the type is
            // RALLEREX.
            RALLEREXDeviceType deviceType = (RALLEREXDeviceType)(Convert.ToInt32(channelString.Substring(0, 1)));
            var netNum = Convert.ToInt32(channelString.Substring(1, 3));
            var unitNum = Convert.ToByte(channelString.Substring(4, 3));

            return new ChannelStruct(deviceType, netNum, unitNum)
            {
                Circuit = Convert.ToInt16(channelString.Substring(7, 3))
            };
        }

        public ChannelSettings ToChannelSettings()
        {
            return new ChannelSettings(DeviceType, NetworkNumber, UnitNumber, Circuit);
        }

        public void IncrCircuit()
        {
            // Only RALLEREX and DMX circuits advance; other types are left as they are.
            if (DeviceType == RALLEREXDeviceType.RALLEREX || DeviceType == RALLEREXDeviceType.DMX)
            {
                Circuit++; 
            }
        }

        public void IncrUnit()
        {
            // RALLEREX moves to the next unit and DMX to the next universe, both restarting at
            // circuit 1; a unit of 255 wraps to 0 as a byte.
            switch (DeviceType)
            {
                case RALLEREXDeviceType.RALLEREX:
                    UnitNumber++;
                    Circuit = 1;
                    break;
                case RALLEREXDeviceType.DMX:
                    NetworkNumber++;
                    Circuit = 1;
                    break;
            }
        }
        
        public bool Equals(ChannelStruct otherChannel)
        {
            if (DeviceType != otherChannel.DeviceType)
                return false;

            return DeviceType switch
            {
                RALLEREXDeviceType.RALLEREX => NetworkNumber == otherChannel.NetworkNumber &&
                                     UnitNumber == otherChannel.UnitNumber && Circuit == otherChannel.Circuit,
                RALLEREXDeviceType.DMX => NetworkNumber == otherChannel.NetworkNumber && Circuit == otherChannel.Circuit,
                _ => true
            };
        }

        public override bool Equals(object obj)
        {
            // Only a boxed ChannelStruct can match; a ChannelSettings argument returns false here.
            if (!(obj is ChannelStruct))
                return false;

            var channel = (ChannelStruct)obj;
            return Equals(channel);
        }

        /// <summary>
        /// The hash takes the fields Equals compares: unit only for RALLEREX, and the type alone
        /// for kinds other than RALLEREX and DMX.
        /// </summary>
        public override int GetHashCode()
        {
            return DeviceType == RALLEREXDeviceType.RALLEREX
                ? HashCode.Combine(DeviceType, NetworkNumber, UnitNumber, Circuit)
                : DeviceType == RALLEREXDeviceType.DMX ? HashCode.Combine(DeviceType, NetworkNumber, Circuit) : HashCode.Combine(DeviceType);
        }

        public bool IsRallerexUnit(int network, int unit)
        {
            // Circuit is ignored, so any circuit on that network and unit matches.
            return DeviceType == RALLEREXDeviceType.RALLEREX && NetworkNumber == network && UnitNumber == unit;
        }

        public string CheckForInvalidValues()
        {
            // Null means no problem was found; only the first failing field is reported, and types
            // other than RALLEREX and DMX are never checked.
            string errorString = null;

            switch (this.DeviceType)
            {
                case RALLEREXDeviceType.RALLEREX:
                    // RALLEREX units must be 1 to 240 and circuits 1 to 512.
                    if (UnitNumber < NetworkPreferences.MinRALLEREXUnit || UnitNumber > NetworkPreferences.MaxRALLEREXUnit)
                        errorString = "Invalid RALLEREX unit id: " + UnitNumber.ToString("X2");
                    else if (Circuit < NetworkPreferences.MinRALLEREXCircuit || Circuit > NetworkPreferences.MaxRALLEREXCircuit)
                        errorString = "Invalid circuit number: " + Circuit;
                    break;
                case RALLEREXDeviceType.DMX:
                    if (NetworkNumber < NetworkPreferences.MinDMXUniverseNetwork || NetworkNumber > NetworkPreferences.MaxDMXUniverseNetwork)
                        errorString = "Invalid DMX universe: " + NetworkNumber;
                    else if (Circuit < NetworkPreferences.MinDMXCircuit || Circuit > NetworkPreferences.MaxDMXCircuit)
                        errorString = "Invalid channel number: " + Circuit;
                    break;
            }

            return errorString;
        }

        public string ChannelString(TextUtils.Channel2StringHandler channelStringFunc)
        {
            return channelStringFunc((int)this.DeviceType, NetworkNumber, UnitNumber, Circuit);
        }

        public override string ToString()
        {
            // Fields are padded to width 3, so DMX universe 2 channel 7 prints as "DMX-  2-channel
            // 7".
            var deviceTypeStr = $"{this.DeviceType}";
            switch (this.DeviceType)
            {
                case RALLEREXDeviceType.RALLEREX:
                    var netName = NetworkPreferences.Instance.GetRallerexNetName(NetworkNumber);
                    return $"{deviceTypeStr}-{netName}-unit {UnitNumber:X2}-circuit {Circuit,3}";
                case RALLEREXDeviceType.DMX:
                    return $"{deviceTypeStr}-{NetworkNumber,3}-channel {Circuit,3}";
                default:
                    return deviceTypeStr;
            }
        }
    }
}
