/*
 * Subclasses supply the children and leaf state for a TreePath. The four protected internal On
 * methods raise the matching events, which lets TreeModel announce inserts and removals. Each
 * raiser does nothing when no handler is attached.
 */
using System.Collections;

namespace ZenriVel.DotNetShared.TreeViewAdvModel;

/// <summary>
/// Holds the events of an <see cref="ITreeModel"/> and the methods that raise them.
/// </summary>
public abstract class TreeModelBase : ITreeModel
{
    public abstract IEnumerable GetChildren(TreePath treePath);

    public abstract bool IsLeaf(TreePath treePath);

    public event EventHandler<TreeModelEventArgs>? NodesChanged;
    public event EventHandler<TreeModelEventArgs>? NodesInserted;
    public event EventHandler<TreeModelEventArgs>? NodesRemoved;
    public event EventHandler<TreePathEventArgs>? StructureChanged;

    protected internal void OnNodesChanged(TreeModelEventArgs args) => NodesChanged?.Invoke(this, args);

    protected internal void OnNodesInserted(TreeModelEventArgs args) => NodesInserted?.Invoke(this, args);

    protected internal void OnNodesRemoved(TreeModelEventArgs args) => NodesRemoved?.Invoke(this, args);

    protected internal void OnStructureChanged(TreePathEventArgs args) => StructureChanged?.Invoke(this, args);
}
