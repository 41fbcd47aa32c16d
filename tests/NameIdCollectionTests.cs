/*
 * Tests SharedObjectCollection with Prop, which carries properties of many value types so the XML
 * round trip covers each of them. NewCollection binds a collection to a file, Load loads it and
 * requires an empty message string, and Tree builds a fully populated item. The tests cover saving
 * and loading, renaming duplicate names on load, case-insensitive unique names and lookups, and
 * cloning. They also cover removal marking unsaved changes, locking between enumeration, sorting
 * and a failed batch add, and reloading after the file changes.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SkiaSharp;
using ZenriVel.DotNetShared.NameIdCollection;

namespace ZenriVel.DotNetShared.Tests;

public class NameIdCollectionTests
{
    public sealed class Prop(string? id) : SharedObjectBase(id!)
    {
        public int Count { get; set; }
        public byte Level { get; set; }
        public decimal Price { get; set; }
        public double Ratio { get; set; }
        public float Scale { get; set; }
        public bool On { get; set; }
        public DateTime When { get; set; }
        public DayOfWeek Day { get; set; }
        public SKColor Colour { get; set; }
    }

    private static SharedObjectCollection<Prop> NewCollection(string file)
        => new(NullLogger.Instance) { FileName = file };

    private static async Task<SharedObjectCollection<Prop>> Load(string file)
    {
        var collection = NewCollection(file);
        // LoadAsync returns its messages as one string, and an empty string means nothing was
        // reported.
        Assert.Equal(string.Empty, await collection.LoadAsync(null, CancellationToken.None));
        return collection;
    }

    private static Prop Tree() => new(null)
    {
        Name = "Tree", Count = -7, Level = 200, Price = 1.25m, Ratio = 0.5, Scale = 2.5f, On = true,
        When = new DateTime(2024, 12, 24, 18, 30, 0, DateTimeKind.Utc), Day = DayOfWeek.Friday, Colour = new SKColor(0x10, 0x20, 0x30, 0x40),
    };

    [Fact]
    public async Task CollectionSavesToXmlAndLoadsBack()
    {
        var file = Path.Combine(TestHost.NewFolder(), "props.xml");
        var saved = NewCollection(file);
        var tree = Tree();
        saved.Add(tree);
        saved.Add(new Prop(null) { Name = "Arch" });
        var result = new ObnoLia();
        saved.Save(result);
        // On the second save a file already exists, and the test expects a .bak copy of it.
        saved.Save(result);
        Assert.False(saved.UnsavedChanges);
        Assert.True(File.Exists(file + ".bak"));

        var loaded = await Load(file);

        Assert.True(loaded.IsLoaded);
        Assert.False(loaded.UnsavedChanges);
        Assert.Equal(new[] { "Tree", "Arch" }, loaded.Select(p => p.Name));
        var back = loaded.FindById(tree.Id)!;
        Assert.Equal((tree.Count, tree.Level, tree.Price, tree.Ratio, tree.Scale, tree.On, tree.When, tree.Day, tree.Colour),
            (back.Count, back.Level, back.Price, back.Ratio, back.Scale, back.On, back.When, back.Day, back.Colour));
        // The stored time must load back as UTC, not just with equal ticks.
        Assert.Equal(DateTimeKind.Utc, back.When.Kind);
    }

    [Fact]
    public async Task DuplicateNamesInAFileAreRenamedOnLoad()
    {
        var file = Path.Combine(TestHost.NewFolder(), "props.xml");
        // "tree" differs from "Tree" only in case, yet still counts as a duplicate. Colour "FF00"
        // is read as the hex number 0x0000FF00, which is alpha 0 and green 0xFF.
        File.WriteAllText(file, """<root version="2"><Prop id="a" Name="Tree" /><Prop id="b" Name="tree" Colour="FF00" /></root>""");
        var collection = NewCollection(file);

        var messages = await collection.LoadAsync(null, CancellationToken.None);

        Assert.Contains("Renamed 'tree' to 'tree (2)'", messages);
        Assert.True(collection.UnsavedChanges);
        Assert.Equal(2, collection.FileVersion);
        Assert.Equal(new[] { "Tree", "tree (2)" }, collection.Select(p => p.Name));
        Assert.Equal(new SKColor(0, 0xFF, 0, 0), collection.FindById("b")!.Colour);
    }

    [Fact]
    public void NamesAreUniqueAndFoundByIdOrName()
    {
        var collection = NewCollection(string.Empty);
        var tree = Tree();
        collection.Add(tree);
        collection.Add(new Prop(null) { Name = "Tree (2)" });

        // "Tree" and "Tree (2)" are both taken when case is ignored, so the next free suffix is 3
        // and the requested casing is kept.
        Assert.Equal("tree (3)", collection.CreateUniqueName("tree"));
        Assert.Same(tree, collection.FindByIdOrName("unknown", "TREE"));
        // When the id and the name match different items, the id wins.
        Assert.Same(tree, collection.FindByIdOrName(tree.Id, "Tree (2)"));
        // "tree (2)" clashes with "Tree (2)" when case is ignored, and Assert.Throws requires
        // exactly Exception, not a subclass.
        Assert.Throws<Exception>(() => collection.Rename(tree, "tree (2)"));

        // Clone copies the values but gives a new id, while cloneId: true keeps the id.
        var copy = (Prop)tree.Clone()!;
        Assert.NotEqual(tree.Id, copy.Id);
        Assert.Equal((tree.Name, tree.Colour, tree.When), (copy.Name, copy.Colour, copy.When));
        Assert.Equal(tree.Id, tree.Clone(cloneId: true)!.Id);
    }

    [Fact]
    public void RemovingItemsMarksUnsavedChanges()
    {
        var collection = NewCollection(string.Empty);
        var tree = Tree();
        var arch = new Prop(null) { Name = "Arch" };
        collection.Add(new[] { tree, arch });

        // The flag is reset so that each Remove overload's own effect is seen.
        collection.UnsavedChanges = false;
        collection.Remove(tree);
        Assert.True(collection.UnsavedChanges);

        collection.UnsavedChanges = false;
        collection.Remove(new[] { arch });
        Assert.True(collection.UnsavedChanges);
        Assert.Empty(collection);
    }

    [Fact]
    public void SortWaitsForReadersAndAFailedBatchReleasesTheLock()
    {
        var collection = NewCollection(string.Empty);
        collection.Add(Tree());
        collection.Add(new Prop(null) { Name = "Arch" });

        var sorter = new Thread(() => collection.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name))) { IsBackground = true };
        using (var reader = collection.GetEnumerator())
        {
            reader.MoveNext();
            sorter.Start();
            // The open enumerator keeps the sorter waiting past 200 ms, and the reader still sees
            // the old order, with Arch second.
            Assert.False(sorter.Join(200));
            reader.MoveNext();
            Assert.Equal("Arch", reader.Current.Name);
        }
        sorter.Join();
        Assert.Equal(new[] { "Arch", "Tree" }, collection.Select(p => p.Name));

        // A batch containing a null item fails. HasName on another thread must then finish within
        // 5 s, so the failed Add must leave no lock held.
        Assert.Throws<NullReferenceException>(() => collection.Add(new Prop[] { null! }));
        var other = new Thread(() => collection.HasName("Tree")) { IsBackground = true };
        other.Start();
        Assert.True(other.Join(5000));
    }

    [Fact]
    public async Task ReloadIfChangedReloadsOnlyAfterAnOutsideWrite()
    {
        var file = Path.Combine(TestHost.NewFolder(), "props.xml");
        var writer = NewCollection(file);
        writer.Add(Tree());
        writer.Save(new ObnoLia());
        var collection = await Load(file);
        var updates = 0;
        collection.CollectionUpdated += (_, _) => updates++;

        // Nothing has changed since loading, so no CollectionUpdated event is raised.
        await collection.ReloadIfChangedAsync(null, CancellationToken.None);
        Assert.Equal(0, updates);

        writer.Add(new Prop(null) { Name = "Arch" });
        writer.Save(new ObnoLia());
        // Moving the write time a minute ahead makes it differ from the one seen at load.
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
        await collection.ReloadIfChangedAsync(null, CancellationToken.None);

        Assert.Equal(1, updates);
        Assert.Equal(new[] { "Tree", "Arch" }, collection.Select(p => p.Name));
    }
}
