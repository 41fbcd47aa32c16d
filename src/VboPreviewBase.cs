/*
 * Holds bulb vertex positions and one packed RGBA color per vertex, uploads them to two GL buffer
 * objects and draws them with fixed-function client arrays. Subclasses add vertices to vertList
 * between StartBulbDefinition and EndBulbDefinition. Then CreateBuffers, SendVertexData, color
 * changes with SendColorData, and PaintBuffers run with the GL context current.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;


namespace ZenriVel.DotNetShared
{
	public abstract class VboPreviewBase
	{
		protected VboPreviewBase()
		{
		}

		public abstract int BulbCount { get; }

		public abstract void SetBulbColor(int bulbIdx, System.Drawing.Color color, byte opacity);

		public abstract int AddBulbShape(float centerX, float centerY, float width, float height, LightBulbs.PropBulbShapes bulbShape);

		protected abstract PrimitiveType GLPrimitive { get; }

		public abstract void StartBulbDefinition();

		protected OpenTK.Vector2[] vertArray;
		protected int[] colorArray;

		protected int vbo_position;
		protected int vbo_color;

		public bool TransparencyEnabled { get; set; }

		public bool IsPoints
		{
			get { return GLPrimitive == PrimitiveType.Points; }
		}

		protected List<Vector2> vertList = new List<Vector2>();

		/// <summary>
		/// Generates only the buffers that are still missing, so repeated calls are harmless. On a
		/// GL error the handle is reset to 0 and false is returned.
		/// </summary>
		public bool CreateBuffers()
		{
			if (vbo_position == 0)
			{
				GL.GenBuffers(1, out vbo_position);
				if (GL.GetError() != ErrorCode.NoError)
				{
					vbo_position = 0;
					return false;
				}
			}
			if (vbo_color == 0)
			{
				GL.GenBuffers(1, out vbo_color);
				if (GL.GetError() != ErrorCode.NoError)
				{
					vbo_color = 0;
					return false;
				}
			}
			return true;
		}

		public void DeleteBuffers()
		{
			if (vbo_position != 0)
			{
				GL.DeleteBuffers(1, ref vbo_position);
			}
			vbo_position = 0;
			if (vbo_color != 0)
			{
				GL.DeleteBuffers(1, ref vbo_color);
			}
			vbo_color = 0;
		}

		public bool BuffersCreated
		{
			get { return vbo_position != 0 && vbo_color != 0; }
		}


		/// <summary>
		/// Freezes vertList into vertArray. The existing colors are kept when the vertex count is
		/// unchanged, so a redefinition does not reset them.
		/// </summary>
		public void EndBulbDefinition()
		{
			vertArray = vertList.ToArray();
			if (colorArray == null || colorArray.Length != vertArray.Length)
			{
				colorArray = new int[vertList.Count];
			}
			vertList.Clear();
		}


		public void PaintBuffers()
		{
			if (vbo_position == 0 || vbo_color == 0 || colorArray == null)
			{
				return;
			}

			if (TransparencyEnabled)
			{
				GL.Enable(EnableCap.Blend);
				GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			}

			GL.EnableClientState(ArrayCap.ColorArray);
			GL.EnableClientState(ArrayCap.VertexArray);

			GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_position);
			GL.VertexPointer(2, VertexPointerType.Float, 0, 0);

			GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_color);
			// Reads four bytes per vertex, in the memory order produced by ColorToRgba32.
			GL.ColorPointer(4, ColorPointerType.UnsignedByte, 0, IntPtr.Zero);

			GL.DrawArrays(GLPrimitive, 0, vertArray.Length);

			GL.DisableClientState(ArrayCap.VertexArray);
			GL.DisableClientState(ArrayCap.ColorArray);
			if (TransparencyEnabled)
			{
				GL.Disable(EnableCap.Blend);
			}
		}


		/// <summary>
		/// Fills only the CPU-side array, which EndBulbDefinition must have created; SendColorData
		/// must follow for the change to be drawn.
		/// </summary>
		public void ColorAll(Color color)
		{
			int col32 = ColorToRgba32(color);
			for (int i = 0; i < colorArray.Length; i++)
			{
				colorArray[i] = col32;
			}
		}

		public void SendVertexData()
		{
			if (vbo_position == 0 || vertArray == null)
			{
				return;
			}
			GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_position);
			GL.BufferData<Vector2>(BufferTarget.ArrayBuffer, new IntPtr(vertArray.Length * Vector2.SizeInBytes), vertArray, BufferUsageHint.StaticDraw);
		}

		public void SendColorData()
		{
			if (vbo_color == 0 || colorArray == null)
			{
				return;
			}
			GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_color);
			// Four bytes per packed color.
			GL.BufferData<int>(BufferTarget.ArrayBuffer, (System.IntPtr)(colorArray.Length * 4), colorArray, BufferUsageHint.StaticDraw);
		}

		/// <summary>
		/// Packs R into the low byte, so on little-endian memory the bytes read R, G, B, A; e.g.
		/// A=255, R=10, G=20, B=30 gives 0xFF1E140A.
		/// </summary>
		public int ColorToRgba32(Color c)
		{
			return (c.A << 24) | (c.B << 16) | (c.G << 8) | c.R;
		}

	}
}
