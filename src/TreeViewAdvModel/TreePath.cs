using System;

namespace ZenriVel.DotNetShared.TreeViewAdvModel
{
	/// <summary>Represents an array of objects that uniquely identifies a node location in a <see cref="ITreeModel"/>.</summary>
	public class TreePath
	{
		/// <summary>Represents a <see cref="TreePath"/> object that has no elements.</summary>
		public static readonly TreePath Empty = new TreePath();

		/// <summary>Initializes a new instance of the <see cref="TreePath"/> class.</summary>
		public TreePath()
		{
			// An empty path has zero elements, so FirstNode and LastNode return null for it.
			FullPath = Array.Empty<object>();
		}
		/// <summary>Initializes a new instance of the <see cref="TreePath"/> class.</summary>
		/// <param name="node">An <see cref="Object"/> that is a reference to a node.</param>
		public TreePath(object node)
		{
			FullPath = new[] { node };
		}
		/// <summary>Initializes a new instance of the <see cref="TreePath"/> class.</summary>
		/// <param name="path">An <see cref="Object"/> array containing elements that uniquely identify a node in a model.</param>
		public TreePath(object[] path)
		{
			// The array is kept as given; a null array makes FirstNode, LastNode and IsEmpty
			// throw.
			FullPath = path;
		}
		/// <summary>Initializes a new instance of the <see cref="TreePath"/> class.</summary>
		/// <param name="parent">A <see cref="TreePath"/> object that identifies a node in a model.</param>
		/// <param name="node">An <see cref="Object"/> that is a reference to a node.</param>
		public TreePath(TreePath parent, object node)
		{
			// This builds a new array one longer than the parent's and leaves the parent
			// unchanged; for example, parent [a, b] plus c gives [a, b, c].
			FullPath = new object[parent.FullPath.Length + 1];
			for (var i = 0; i < FullPath.Length - 1; i++)
				FullPath[i] = parent.FullPath[i];
			FullPath[^1] = node;
		}

		/// <summary>Returns the first object in this <see cref="TreePath"/>.</summary>
		public object FirstNode {
			get {
				// This guard makes FirstNode return null for an empty path instead of throwing
				// IndexOutOfRangeException.
				if (FullPath.Length == 0)
					return null;
				return FullPath[0];
			}
		}

		/// <summary>Gets an <see cref="Object"/> array containing all the elements in the path.</summary>
		public object[] FullPath { get; }

		/// <summary>Returns the last object in this <see cref="TreePath"/>.</summary>
		public object LastNode {
			get {
				if (FullPath.Length == 0)
					return null;
				return FullPath[^1];
			}
		}

		/// <summary>Determines whether a <see cref="TreePath"/> is empty.</summary>
		/// <returns><see langword="true"/> if the path is empty; otherwise, <see langword="false"/>.</returns>
		public bool IsEmpty()
		{
			return FullPath.Length == 0;
		}
	}
}
