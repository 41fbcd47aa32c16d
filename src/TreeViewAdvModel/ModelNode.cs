/*
 * Builds a tree of text nodes whose parent link and sibling index are set only by the private
 * child collection. Setting Parent, adding, removing, replacing and sorting all pass through that
 * collection. It renumbers siblings and reports each insert or removal to the first TreeModel
 * found walking up from the owner. Text edits and sorts report through the same lookup, using the
 * parent's path and the node's index.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace ZenriVel.DotNetShared.TreeViewAdvModel;

public class ModelNode
{
    private NodeCollection nodes;
    private ModelNode parent;
    private string text;

    public ModelNode () : this(string.Empty) { }

    public int Index { get; private set; } = -1;

    public ModelNode(string text)
    {
        this.text = text;
        Init();
    }

    public virtual bool IsLeaf
    {
        get { return false; }
    }

    /// <summary>
    /// True for a child of a parentless root.
    /// </summary>
    public bool IsFirstLevel => Parent is { Parent: null };

    /// <summary>
    /// Gets the next sibling node
    /// </summary>
    public ModelNode? NextNode
    {
        get
        {
            int index = Index;
            if (parent == null || index < 0 || index >= parent.Nodes.Count - 1)
                return null;

            return parent.Nodes[index + 1];
        }
    }

    public Collection<ModelNode> Nodes
    {
        get { return nodes; }
    }

    public ModelNode? Parent
    {
        get { return parent; }
        set
        {
            // The setter never writes the field. Removal from the old collection clears it, and
            // adding to the new one sets it along with the index, appending at the end.
            if (value != parent)
            {
                parent?.Nodes.Remove(this);
                value?.Nodes.Add(this);
            }
        }
    }

    /// <summary>
    /// Gets the previous sibling node.
    /// </summary>
    public ModelNode? PreviousNode
    {
        get
        {
            int index = Index;
            if (parent == null || index <= 0)
                return null;

            return parent.Nodes[index - 1];
        }
    }

    public object? Tag { get; set; }

    public virtual string Text
    {
        get { return text; }
        set
        {
            if (text != value)
            {
                text = value;
                NotifyModel();
            }
        }
    }

    internal TreeModel? Model { get; set; }

    public void SortNodes(Comparison<ModelNode> comparer)
    {
        nodes.Sort(comparer);
        NotifyStructureChanged();
    }

    /// <summary>
    /// from this node to topmost parent
    /// </summary>
    public string GetLocationId()
    {
        // Collects indexes from this node up to the root. For example, index 2 under index 0 under
        // a root at -1 gives 2-0--1.
        var node = this;
        List<int> indexes = new List<int>();
        while (node != null)
        {
            indexes.Add(node.Index);
            node = node.Parent;
        }
        return string.Join("-", indexes);
    }

    public override string ToString()
    {
        return Text;
    }

    public virtual ModelNode Clone()
    {
        // MemberwiseClone copies fields. Init then gives the clone its own empty child list and no
        // parent, the clone is detached from the index and model, and the children are cloned below.
        ModelNode node = (ModelNode)MemberwiseClone();
        node.Init();
        node.Index = -1;
        node.Model = null;
        foreach (ModelNode child in Nodes)
        {
            // Adding through the clone's collection sets each copied child's parent to the clone
            // and gives it its index.
            node.Nodes.Add(child.Clone());
        }
        return node;
    }

    protected void Init()
    {
        nodes = new NodeCollection(this);
        parent = null;
    }

    protected void NotifyStructureChanged()
    {
        TreeModel model = FindModel();
        // A node without a parent, such as the root, reports nothing, because the event is built
        // from the parent's path.
        if (model != null && Parent != null)
        {
            TreeModelEventArgs args = new TreeModelEventArgs(model.GetPath(Parent), new int[] { Index }, new object[] { this });
            model.OnStructureChanged(args);
        }
    }

    protected void NotifyModel()
    {
        TreeModel model = FindModel();
        if (model != null && Parent != null)
        {
            TreeModelEventArgs args = new TreeModelEventArgs(model.GetPath(Parent), new int[] { Index }, new object[] { this });
            model.OnNodesChanged(args);
        }
    }

    private TreeModel? FindModel()
    {
        // The first node up the chain with Model set is used, so nodes below it need no Model of
        // their own.
        for (ModelNode node = this; node != null; node = node.Parent)
        {
            if (node.Model != null)
                return node.Model;
        }

        return null;
    }

    private class NodeCollection : Collection<ModelNode>
    {
        private readonly ModelNode owner;
        /// <summary>
        /// The same list given to the base is kept here because Collection offers no Sort.
        /// </summary>
        private readonly List<ModelNode> list;

        public NodeCollection(ModelNode owner) : this(owner, new List<ModelNode>())
        {
        }

        private NodeCollection(ModelNode owner, List<ModelNode> list) : base(list)
        {
            this.owner = owner;
            this.list = list;
        }

        public void Sort(Comparison<ModelNode> comparer)
        {
            list.Sort(comparer);
            for (int i = 0; i < Count; ++i)
                this[i].Index = i;
        }

        protected override void ClearItems()
        {
            // Removes from the end one by one so that each child is detached and reported by
            // RemoveItem.
            while (Count != 0)
                RemoveAt(Count - 1);
        }

        protected override void InsertItem(int index, ModelNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // A node already under this owner is neither duplicated nor moved.
            if (item.Parent != owner)
            {
                item.Parent?.Nodes.Remove(item);
                item.parent = owner;
                item.Index = index;
                // Later siblings shift up first, e.g. inserting at 1 into A, B, C makes B 2 and C
                // 3.
                for (int i = index; i < Count; ++i)
                    this[i].Index++;
                base.InsertItem(index, item);
                owner.FindModel()?.OnNodeInserted(owner, index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            ModelNode item = this[index];
            item.parent = null;
            item.Index = -1;
            // Mirrors InsertItem: later siblings shift down, and the event fires after removal.
            for (int i = index + 1; i < Count; ++i)
                this[i].Index--;
            base.RemoveItem(index);
            owner.FindModel()?.OnNodeRemoved(owner, index, item);
        }

        protected override void SetItem(int index, ModelNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // The old node is detached and reported before the new one is inserted.
            RemoveAt(index);
            InsertItem(index, item);
        }
    }
}
