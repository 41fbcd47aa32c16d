/*
 * Declares a tree data source addressed by TreePath: callers ask for a node's children or whether
 * it is a leaf, and subscribe to events for changed nodes or structure.
 */
using System;
using System.Collections;

namespace ZenriVel.DotNetShared.TreeViewAdvModel
{
	public interface ITreeModel
	{
		IEnumerable GetChildren(TreePath treePath);
		bool IsLeaf(TreePath treePath);

		event EventHandler<TreeModelEventArgs>? NodesChanged;
		event EventHandler<TreeModelEventArgs>? NodesInserted;
		event EventHandler<TreeModelEventArgs>? NodesRemoved;
		event EventHandler<TreePathEventArgs>? StructureChanged;
	}
}
