using System;

namespace ZenriVel.DotNetShared.TreeViewAdvModel
{
	/// <summary>Provides the <see cref="TreeModelBase"/> implementation of the <see cref="ITreeModel.StructureChanged"/> event.</summary>
	public class TreePathEventArgs : EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="TreePathEventArgs"/> class.</summary>
		public TreePathEventArgs()
		{
			// The default is an empty path rather than null, so Path is never null.
			Path = new TreePath();
		}
		/// <summary>Initializes a new instance of the <see cref="TreePathEventArgs"/> class.</summary>
		/// <param name="path">The path of the node that has changed.</param>
		public TreePathEventArgs(TreePath path)
		{
			// Null is rejected so that handlers can always read Path without a null check.
			if (path == null)
				throw new ArgumentNullException();
			Path = path;
		}

		/// <summary>Gets the path of the node that has changed.</summary>
		public TreePath Path { get; }
	}
}
