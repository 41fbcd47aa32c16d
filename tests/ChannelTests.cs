/*
 * Checks how ChannelStruct and ChannelSettings parse channel strings, validate their fields,
 * format and expand into ranges, step to the next channel, and compare with each other by device
 * type.
 */
namespace ZenriVel.DotNetShared.Tests;

public class ChannelTests
{
    [Fact]
    public void ChannelJobParsesComparesExpandsAndNames()
    {
        var channel = ChannelStruct.FromChannelString("1002005017");
        Assert.Equal((RALLEREXDeviceType.RALLEREX, 2, (byte)5, (short)17), (channel.DeviceType, channel.NetworkNumber, channel.UnitNumber, channel.Circuit));
        Assert.Null(channel.CheckForInvalidValues());
        Assert.Equal("1002005017", channel.ChannelString(TextUtils.Channel2String));
        Assert.Equal("1002005", channel.ChannelString(TextUtils.Channel2NetworkAndUnit));
        // Network 2 is shown as "Aux B", and the circuit is padded so that 17 prints with a
        // leading space.
        Assert.Equal("RALLEREX-Aux B-unit 05-circuit  17", channel.ToString());

        var settings = channel.ToChannelSettings();
        Assert.True(settings.Equals(channel));
        Assert.Equal("RALLEREX: Aux B, unit 05, circuit 17", settings.ToString());
        Assert.Equal("Aux B 05.17", settings.ChannelString(TextUtils.CompactDescription));
        Assert.Equal("DMX 3.9", TextUtils.CompactDescription((int)RALLEREXDeviceType.DMX, 3, 0, 9));
        Assert.Equal("DMX: univ 3, channel 9", new ChannelSettings(RALLEREXDeviceType.DMX, 3, 7, 9).ToString());
        Assert.Equal("DMX-  3-channel   9", new ChannelStruct(RALLEREXDeviceType.DMX, 3, 7) { Circuit = 9 }.ToString());
        // The DMX string leaves out the unit: unit 7 becomes zeros. Device type 0 gives all zeros.
        Assert.Equal("7003000009", TextUtils.Channel2String((int)RALLEREXDeviceType.DMX, 3, 7, 9));
        Assert.Equal("0000000000", TextUtils.Channel2String(0, 3, 7, 9));

        var range = new ChannelRangeClass(RALLEREXDeviceType.RALLEREX, 2, 5, 16, 3).GetChannels().ToList();
        // A range that starts at circuit 16 with a count of 3 yields circuits 16, 17 and 18.
        Assert.Equal([16, 17, 18], range.Select(c => (int)c.Circuit));
        Assert.True(range[1].Follows(range[0]));
        Assert.False(range[0].Follows(range[1]));

        // IncrCircuit moves the circuit from 17 to 18.
        channel.IncrCircuit();
        Assert.Equal(18, channel.Circuit);
        // IncrUnit moves to unit 6 and resets the circuit to 1.
        channel.IncrUnit();
        Assert.Equal(((byte)6, (short)1), (channel.UnitNumber, channel.Circuit));
        var dmx = new ChannelStruct(RALLEREXDeviceType.DMX);
        // For DMX, IncrUnit advances the universe, which is held in NetworkNumber.
        dmx.IncrUnit();
        Assert.Equal(2, dmx.NetworkNumber);
    }

    [Theory]
    [InlineData("1002000001", "Invalid RALLEREX unit id: 00")]
    [InlineData("1002241001", "Invalid RALLEREX unit id: F1")]
    [InlineData("1002005513", "Invalid circuit number: 513")]
    [InlineData("7000000001", "Invalid DMX universe: 0")]
    [InlineData("7001000000", "Invalid channel number: 0")]
    [InlineData("6001000000", null)]
    public void CheckForInvalidValuesNamesTheBadField(string channelString, string? expected)
    {
        Assert.Equal(expected, ChannelStruct.FromChannelString(channelString).CheckForInvalidValues());
    }

    [Theory]
    [InlineData("100200501")]
    [InlineData("1002256001")]
    [InlineData("1002x05001")]
    public void FromChannelStringRefusesShortOrBadText(string channelString)
    {
        Assert.ThrowsAny<Exception>(() => ChannelStruct.FromChannelString(channelString));
    }

    [Fact]
    public void ChannelSettingsOrderAndEqualityFollowTheDeviceType()
    {
        var rallerex = new ChannelSettings(RALLEREXDeviceType.RALLEREX, 1, 2, 3);
        var otherUnit = new ChannelSettings(RALLEREXDeviceType.RALLEREX, 1, 3, 1);
        var dmxA = new ChannelSettings(RALLEREXDeviceType.DMX, 1, 5, 3);
        var dmxB = new ChannelSettings(RALLEREXDeviceType.DMX, 1, 9, 3);

        // Values are ordered by device type first, then by unit within it.
        Assert.True(rallerex < otherUnit);
        Assert.True(rallerex < dmxA);
        // DMX equality and hash codes ignore the unit (5 against 9). SEQUENCE equality also
        // ignores network and circuit.
        Assert.Equal(dmxA, dmxB);
        Assert.Equal(dmxA.GetHashCode(), dmxB.GetHashCode());
        Assert.NotEqual(rallerex, new ChannelSettings(RALLEREXDeviceType.RALLEREX, 1, 3, 3));
        Assert.Equal(new ChannelSettings(RALLEREXDeviceType.SEQUENCE, 1, 0, 1), new ChannelSettings(RALLEREXDeviceType.SEQUENCE, 2, 0, 9));
        Assert.Equal(new ChannelSettings(new ChannelStruct(RALLEREXDeviceType.RALLEREX, 1, 2) { Circuit = 3 }).GetHashCode(), rallerex.GetHashCode());
        // Empty compares equal to any value of device type None.
        Assert.Equal(0, ChannelSettings.Empty.CompareTo(new ChannelSettings(RALLEREXDeviceType.None, 5, 0, 7)));
        // A null sorts before any value, and two nulls count as equal.
        Assert.Equal(1, rallerex.CompareTo((object?)null));
        Assert.True(null < rallerex);
        Assert.False(rallerex < null);
        Assert.True(null >= (ChannelSettings?)null);
    }
}
