using System.Collections;

namespace ZenriVel.DotNetShared.TreeViewAdvModel;

/// <summary>
/// A tree of <see cref="ModelNode"/>s under a root node; the root itself is the empty path.
/// </summary>
public class TreeModel : TreeModelBase
{
    public TreeModel()
    {
        Root = new ModelNode { Model = this };
    }

    public ModelNode Root { get; }

    /// <summary>
    /// The nodes from the root's child down to the node.
    /// </summary>
    public TreePath GetPath(ModelNode node)
    {
        var path = new Stack<object>();
        for (var n = node; n != null && n != Root; n = n.Parent)
            path.Push(n);
        return new TreePath(path.ToArray());
    }

    public override IEnumerable GetChildren(TreePath treePath) => NodeAt(treePath).Nodes;

    public override bool IsLeaf(TreePath treePath) => NodeAt(treePath).IsLeaf;

    internal void OnNodeInserted(ModelNode parent, int index, ModelNode node)
        => OnNodesInserted(new TreeModelEventArgs(GetPath(parent), new[] { index }, new object[] { node }));

    internal void OnNodeRemoved(ModelNode parent, int index, ModelNode node)
        => OnNodesRemoved(new TreeModelEventArgs(GetPath(parent), new[] { index }, new object[] { node }));

    private ModelNode NodeAt(TreePath treePath) => treePath.IsEmpty() ? Root : (ModelNode)treePath.LastNode;
}
