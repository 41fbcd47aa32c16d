/*
 * Drives TreeModel and ListModel through node edits and turns each model event into a line of
 * text, so one assert can compare the whole event order. Each recorded line holds the parent path,
 * the indices and the children.
 */
using ZenriVel.DotNetShared.TreeViewAdvModel;

namespace ZenriVel.DotNetShared.Tests;

public class TreeModelTests
{
    private readonly List<string> events = [];

    private void Record(TreeModelBase model)
    {
        static string Path(TreePath path) => "/" + string.Join("/", path.FullPath);
        model.NodesInserted += (_, e) => events.Add($"inserted {Path(e.Path)} {string.Join(",", e.Indices)} {string.Join(",", e.Children)}");
        model.NodesRemoved += (_, e) => events.Add($"removed {Path(e.Path)} {string.Join(",", e.Indices)} {string.Join(",", e.Children)}");
        model.NodesChanged += (_, e) => events.Add($"changed {Path(e.Path)} {string.Join(",", e.Indices)} {string.Join(",", e.Children)}");
        model.StructureChanged += (_, e) => events.Add($"structure {Path(e.Path)}");
    }

    [Fact]
    public void NodeChangesRaiseTheModelEventsWithPathsAndIndexes()
    {
        var model = new TreeModel();
        Record(model);
        ModelNode a = new("a"), b = new("b"), c = new("c");

        model.Root.Nodes.Add(a);
        a.Nodes.Add(b);
        a.Nodes.Insert(0, c);
        c.Text = "z";
        a.SortNodes((x, y) => string.CompareOrdinal(x.Text, y.Text));
        b.Parent = model.Root;

        // Sorting a's children, c renamed z and b, raises one structure event; giving b a new
        // parent first removes it from a at index 0, then inserts it after a at root index 1.
        Assert.Equal([
            "inserted / 0 a", "inserted /a 0 b", "inserted /a 0 c", "changed /a 0 z",
            "structure /", "removed /a 0 b", "inserted / 1 b"], events);
        Assert.Equal([a, b], model.GetChildren(TreePath.Empty).Cast<ModelNode>());
        Assert.Equal([c], model.GetChildren(model.GetPath(a)).Cast<ModelNode>());
        Assert.Equal([a, c], model.GetPath(c).FullPath);
        Assert.False(model.IsLeaf(model.GetPath(c)));
        // After the move c is a's only child, so it has no next sibling.
        Assert.Equal((0, null, a), (c.Index, c.NextNode, b.PreviousNode));
    }

    [Fact]
    public void CloneIsDetachedAndRaisesNoEventsOnTheLiveModel()
    {
        var model = new TreeModel();
        model.Root.Nodes.Add(new ModelNode("a"));
        // Recording starts after the setup add, so any event seen later would come from cloning or
        // editing the clones, which stay detached with index -1.
        Record(model);

        var copy = model.Root.Nodes[0].Clone();
        var rootCopy = model.Root.Clone();
        rootCopy.Nodes[0].Text = "z";

        Assert.Equal(-1, copy.Index);
        Assert.Empty(events);
    }

    [Fact]
    public void ListModelRaisesInsertAndStructureEvents()
    {
        var model = new ListModel();
        Record(model);

        model.Add("x");
        model.AddRange(new[] { "y", "z" });
        Assert.Equal(["x", "y", "z"], model.GetChildren(TreePath.Empty).Cast<string>());
        model.Clear();

        // Add reports a single insert, while AddRange and Clear each report only a structure
        // change of the root.
        Assert.Equal(["inserted / 0 x", "structure /", "structure /"], events);
        Assert.Equal(0, model.Count);
    }
}
