/*
 * Presents a flat list as a tree model in which every item is a leaf child of the root, whatever
 * path is asked. Add reports one inserted node at the last index, while AddRange and Clear report
 * a structure change at the root.
 */
using System.Collections;

namespace ZenriVel.DotNetShared.TreeViewAdvModel;

public class ListModel : TreeModelBase
{
    private readonly IList list;

    public ListModel()
    {
        this.list = new List<object>();
    }
    public ListModel(IList list)
    {
        // Keeps the passed list itself, not a copy.
        this.list = list;
    }

    public int Count
    {
        get { return list.Count; }
    }

    public void Add(object item)
    {
        list.Add(item);
        OnNodesInserted(new TreeModelEventArgs(TreePath.Empty, new[] { list.Count - 1 }, new[] { item }));
    }

    public void AddRange(IEnumerable items)
    {
        foreach (object item in items)
            list.Add(item);

        OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
    }

    public void Clear()
    {
        list.Clear();
        OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
    }

    public override IEnumerable GetChildren(TreePath treePath)
    {
        return list;
    }

    public override bool IsLeaf(TreePath treePath)
    {
        return true;
    }
}
