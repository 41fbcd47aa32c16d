using System;

namespace ZenriVel.DotNetShared.TreeViewAdvModel
{
	/// <summary>Provides the <see cref="TreeModelBase"/> implementation of the <see cref="ITreeModel.NodesChanged"/> and <see cref="ITreeModel.NodesInserted"/> events.</summary>
	public class TreeModelEventArgs : TreePathEventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="TreeModelEventArgs"/> class.</summary>
		/// <param name="parent">The parent <see cref="TreePath"/> of the node that has changed.</param>
		/// <param name="children">A <see cref="Object"/> array containing the child nodes that have changed.</param>
		public TreeModelEventArgs(TreePath parent, object[] children)
			: this(parent, null, children) { }
		/// <summary>Initializes a new instance of the <see cref="TreeModelEventArgs"/> class.</summary>
		/// <param name="parent">The parent <see cref="TreePath"/> of the node that has changed.</param>
		/// <param name="indices">An <see cref="Int32"/> array containing the indices of the child nodes.</param>
		/// <param name="children">A <see cref="Object"/> array containing the child nodes that have changed.</param>
		public TreeModelEventArgs(TreePath parent, int[] indices, object[] children)
			: base(parent)
		{
			// The children array is required even when indices is null, so handlers can always
			// rely on Children.
			if (children == null)
				throw new ArgumentNullException("children");
			// Null indices is allowed and means no positions are given; when indices are given,
			// they must pair one-to-one with children.
			if (indices != null)
			{
				if (indices.Length != children.Length)
					throw new ArgumentException("indices and children arrays must have the same length");
			}
			// Both arrays are kept by reference, so later changes by the caller show through here.
			Indices = indices;
			Children = children;
		}
		/// <summary>Gets an <see cref="Object"/> array containing the child nodes that have changed.</summary>
		public object[] Children { get; }

		/// <summary>Gets an <see cref="Int32"/> array containing the indices of the child nodes.</summary>
		public int[] Indices { get; }
	}
}
