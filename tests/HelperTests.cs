/*
 * Runs many small helpers in one test: ObnoLia's warnings, errors and cancellation, XmlUtils
 * reading of attributes, children and serializable properties, collection extensions,
 * ByteListComparer, AutoCount, RandomProvider and AsyncManualResetEvent. Props supplies properties
 * that GetPublicProperties must either keep or leave out.
 */
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZenriVel.DotNetShared.Tests;

public class HelperTests
{
    [Fact]
    public async Task SmallHelpersJob()
    {
        var result = new ObnoLia();
        result.AddWarning("low disk");
        Assert.True(result.Success);
        // A cancelled token adds the error "Cancelled" and clears Success, whereas the earlier
        // warning alone left Success true.
        Assert.True(result.CheckForCancellation(new CancellationToken(true)));
        Assert.False(result.Success);
        Assert.Equal(("low disk", "Cancelled", 1), (result.AllWarnings, result.GetError(0), result.Errors.Count));
        Assert.Throws<ArgumentOutOfRangeException>(() => result.GetWarning(1));
        result.Clear();
        Assert.True(result.Success);

        using (var reader = XmlReader.Create(new StringReader("<show loop='TRUE' count='x' speed='12'/>")))
        {
            // Read moves onto the show element so that its attributes can be read.
            reader.Read();
            bool loop = false;
            int count = 5, speed = 0;
            Assert.True(XmlUtils.ReadBool(reader, "loop", ref loop) && loop);
            // The unparsable "x" returns false and leaves count at 5.
            Assert.False(XmlUtils.ReadInt(reader, "count", ref count));
            Assert.Equal(5, count);
            Assert.True(XmlUtils.ReadInt(reader, "speed", ref speed) && speed == 12);
        }
        var element = XElement.Parse("<show name=''><title>Intro</title></show>");
        // An attribute that is present but empty returns "" rather than the default, and a null
        // element gives the default child value.
        Assert.Equal(("", "dflt", "Intro", "none"), (XmlUtils.GetAttribute(element, "name", "dflt"), XmlUtils.GetAttribute(element, "x", "dflt"),
            XmlUtils.GetChildValue(element, "title"), XmlUtils.GetChildValue(null, "title", "none")));
        // Only Name is expected, because Hidden carries XmlIgnore and ReadOnly has no setter.
        Assert.Equal(["Name"], XmlUtils.GetPublicProperties(typeof(Props)).Select(p => p.Name));

        Assert.Equal(2, new[] { 5, 7, 9 }.IndexOf(v => v > 8));
        Assert.Equal(-1, new[] { "a" }.ItemAndIndexOf(v => v == "b", out var item));
        Assert.Null(item);

        var dest = new ObservableCollection<int> { 9 };
        // CopyTo replaces the destination's contents and drops the 9 already there.
        new[] { 1, 2 }.CopyTo(dest);
        Assert.Equal([1, 2], dest);
        ICollection<int> list = new List<int> { 9 };
        new[] { 3 }.CopyTo(list);
        Assert.Equal([3], list);

        var comparer = new ByteListComparer();
        Assert.True(comparer.Equals([1, 2, 3], [1, 2, 3]));
        Assert.False(comparer.Equals([1, 2, 3], [1, 2, 4]));
        Assert.False(comparer.Equals(null!, [1]));
        Assert.NotEqual(comparer.GetHashCode([1]), comparer.GetHashCode([0, 1]));
        Assert.Equal(comparer.GetHashCode([1, 2, 3, 4, 5]), comparer.GetHashCode([1, 2, 3, 4, 5]));

        var counter = new AutoCount();
        // Tuple parts are read left to right, so the two reads give 1 and then 2.
        Assert.Equal((1, 2), (counter.Value, counter.Value));
        Assert.Same(RandomProvider.GetThreadRandom(), RandomProvider.GetThreadRandom());
        // LongRunning gives the task its own thread, so it must get a different Random.
        var otherThreadRandom = await Task.Factory.StartNew(RandomProvider.GetThreadRandom, TaskCreationOptions.LongRunning);
        Assert.NotSame(RandomProvider.GetThreadRandom(), otherThreadRandom);

        var gate = new AsyncManualResetEvent();
        var waiting = gate.WaitAsync();
        // A Reset before Set leaves the earlier waiter pending. After Set, a later Reset blocks
        // new waiters but does not affect the one already finished.
        gate.Reset();
        Assert.False(waiting.IsCompleted);
        gate.Set();
        await waiting;
        gate.Reset();
        Assert.False(gate.WaitAsync().IsCompleted);
        Assert.True(waiting.IsCompleted);
    }

    public class Props
    {
        public string Name { get; set; } = "";
        [XmlIgnore] public int Hidden { get; set; }
        public int ReadOnly { get; } = 1;
    }
}
