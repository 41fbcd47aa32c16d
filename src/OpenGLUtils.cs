/*
 * Static helpers for an immediate-mode OpenTK renderer on Windows: a cached DPI scale read through
 * GDI, viewport setup for a GLControl, texture upload from a bitmap, a textured full-screen quad
 * and a filled circle. SetupViewport resets the projection to identity, so the quad and circle
 * coordinates are in the -1..1 clip range. Every GL call needs the control's context to be
 * current.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZenriVel.DotNetShared
{
	public static class OpenGLUtils
	{
		/// <summary>
		/// Cached scale; -1 means it has not been computed yet, so the GDI query runs on the first
		/// read only.
		/// </summary>
		private static float _PixelScalingFactor = -1;
		private enum DeviceCap
		{
			VERTRES = 10,
			DESKTOPVERTRES = 117
		}
		[DllImport("gdi32.dll")]
		static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
		/// <summary>
		/// Divides the physical desktop height by the logical height the process sees; e.g. 1080
		/// physical over 720 logical gives 1.5, and an unscaled display gives 1.0.
		/// </summary>
		static float GetPixelScalingFactor()
		{
			float f;
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				IntPtr hdc = g.GetHdc();
				int LogicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.VERTRES);
				int PhysicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.DESKTOPVERTRES);
				f = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;
			}
			return f;
		}
		public static float PixelScalingFactor
		{
			get
			{
				if(_PixelScalingFactor < 0)
				{
					_PixelScalingFactor = GetPixelScalingFactor();
				}
				return _PixelScalingFactor;
			}
		}

		/// <summary>
		/// Makes the control's context current, sets the projection to identity and maps the
		/// viewport to the whole control. The matrix mode is left at Projection.
		/// </summary>
		public static void SetupViewport(OpenTK.GLControl gctrl)
		{
			gctrl.MakeCurrent();
			int w = gctrl.Width;
			int h = gctrl.Height;
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			GL.Viewport(0, 0, w, h);

		}

		/// <summary>
		/// Draws the bound texture over the whole -1..1 square with additive blending (SrcAlpha,
		/// One), so brightness, given as the vertex alpha, scales how much of the texture is added
		/// to what is already drawn. Texture v runs from 1 at the bottom to 0 at the top, matching
		/// LoadTexture, whose first bitmap row is the image's top row. Blend and texturing are
		/// switched off again afterwards.
		/// </summary>
		public static void PaintBackgroundTexture(int textureID, float brightness)
		{
			GL.Enable(EnableCap.Blend);
			GL.Enable(EnableCap.Texture2D);

			GL.Color4(1.0f, 1.0f, 1.0f, brightness);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
			GL.BindTexture(TextureTarget.Texture2D, textureID);

			GL.Begin(PrimitiveType.Quads);
			GL.TexCoord2(0f, 1); GL.Vertex2(-1, -1);
			GL.TexCoord2(1, 1); GL.Vertex2(1, -1);
			GL.TexCoord2(1, 0); GL.Vertex2(1, 1);
			GL.TexCoord2(0f, 0); GL.Vertex2(-1, 1f);

			GL.End();
			GL.Disable(EnableCap.Blend);
			GL.Disable(EnableCap.Texture2D);
		}



		public static int LoadTexture(string filename)
		{
			// A null or empty name throws, with the name itself as the message.
			if (String.IsNullOrEmpty(filename))
				throw new ArgumentException(filename);
			// TexImage2D copies the pixels during upload, so the bitmap can be disposed as soon as
			// LoadTexture returns.
			using var bmp = new Bitmap(filename);
			return LoadTexture(bmp);
		}

		public static int LoadTexture(Bitmap bmp)
		{

			// Locking as 32bpp ARGB converts any source format; in memory each pixel is B, G, R,
			// A, which is why the upload uses Bgra.
			BitmapData data = bmp.LockBits(
			new Rectangle(0, 0, bmp.Width, bmp.Height),
			ImageLockMode.ReadOnly,
			System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			int id = GL.GenTexture();
			GL.BindTexture(TextureTarget.Texture2D, id);
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height,
				0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

			bmp.UnlockBits(data);

			// No mipmaps are built, so the minification filter must not be a mipmap filter or the
			// texture would be incomplete.
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter,
				(int)(TextureMinFilter.Linear));
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter,
				(int)(TextureMagFilter.Linear));
			// The GL texture name; the caller owns it and must delete it.
			return id;
		}


		/// <summary>
		/// Rotates the point (0, r) by 2π/num_segments at each step instead of calling sin and cos
		/// per vertex. With 4 segments the vertices are (0,r), (-r,0), (0,-r), (r,0), shifted by
		/// (cx, cy). With 0 segments the loop never runs and an empty polygon is emitted.
		/// </summary>
		public static void DrawCircle(float cx, float cy, float r, int num_segments)
		{
			double theta = 2 * Math.PI / num_segments;
			double c = Math.Cos(theta);//precalculate the sine and cosine
			double s = Math.Sin(theta);
			double t;

			float x = 0;//we start at angle = 0 
			float y = r;

			GL.Begin(PrimitiveType.Polygon);
			for (int ii = 0; ii < num_segments; ii++)
			{

				GL.Vertex2(x + cx, y + cy);//output vertex 


				t = x;
				x = (float)(c * x - s * y);
				y = (float)(s * t + c * y);
			}
			GL.End();
		}


		/// <summary>
		/// Two public tables of 128 bytes each.
		/// </summary>
		public static byte[] StippleShimmer = new byte[] {
				0xc1, 0xc1, 0xc1, 0xc1,0x83, 0x83, 0x83, 0x83,
				0x07, 0x07, 0x07, 0x07,0x0e, 0x0e, 0x0e, 0x0e,
				0x1c, 0x1c, 0x1c, 0x1c,0x38, 0x38, 0x38, 0x38,
				0x70, 0x70, 0x70, 0x70,0xe0, 0xe0, 0xe0, 0xe0,
				0xc1, 0xc1, 0xc1, 0xc1,0x83, 0x83, 0x83, 0x83,
				0x07, 0x07, 0x07, 0x07,0x0e, 0x0e, 0x0e, 0x0e,
				0x1c, 0x1c, 0x1c, 0x1c,0x38, 0x38, 0x38, 0x38,
				0x70, 0x70, 0x70, 0x70,0xe0, 0xe0, 0xe0, 0xe0,
				0xc1, 0xc1, 0xc1, 0xc1,0x83, 0x83, 0x83, 0x83,
				0x07, 0x07, 0x07, 0x07,0x0e, 0x0e, 0x0e, 0x0e,
				0x1c, 0x1c, 0x1c, 0x1c,0x38, 0x38, 0x38, 0x38,
				0x70, 0x70, 0x70, 0x70,0xe0, 0xe0, 0xe0, 0xe0,
				0xc1, 0xc1, 0xc1, 0xc1,0x83, 0x83, 0x83, 0x83,
				0x07, 0x07, 0x07, 0x07,0x0e, 0x0e, 0x0e, 0x0e,
				0x1c, 0x1c, 0x1c, 0x1c,0x38, 0x38, 0x38, 0x38,
				0x70, 0x70, 0x70, 0x70,0xe0, 0xe0, 0xe0, 0xe0
				};

		public static byte[] StippleTwinkle = new byte[] {
				0xc3, 0xc3, 0xc3, 0xc3, 0x66, 0x66, 0x66, 0x66,
				0x3c, 0x3c, 0x3c, 0x3c, 0x18, 0x18, 0x18, 0x18,
				0x3c, 0x3c, 0x3c, 0x3c, 0x66, 0x66, 0x66, 0x66,
				0xc3, 0xc3, 0xc3, 0xc3, 0x81, 0x81, 0x81, 0x81,
				0xc3, 0xc3, 0xc3, 0xc3, 0x66, 0x66, 0x66, 0x66,
				0x3c, 0x3c, 0x3c, 0x3c, 0x18, 0x18, 0x18, 0x18,
				0x3c, 0x3c, 0x3c, 0x3c, 0x66, 0x66, 0x66, 0x66,
				0xc3, 0xc3, 0xc3, 0xc3, 0x81, 0x81, 0x81, 0x81,
				0xc3, 0xc3, 0xc3, 0xc3, 0x66, 0x66, 0x66, 0x66,
				0x3c, 0x3c, 0x3c, 0x3c, 0x18, 0x18, 0x18, 0x18,
				0x3c, 0x3c, 0x3c, 0x3c, 0x66, 0x66, 0x66, 0x66,
				0xc3, 0xc3, 0xc3, 0xc3, 0x81, 0x81, 0x81, 0x81,
				0xc3, 0xc3, 0xc3, 0xc3, 0x66, 0x66, 0x66, 0x66,
				0x3c, 0x3c, 0x3c, 0x3c, 0x18, 0x18, 0x18, 0x18,
				0x3c, 0x3c, 0x3c, 0x3c, 0x66, 0x66, 0x66, 0x66,
				0xc3, 0xc3, 0xc3, 0xc3, 0x81, 0x81, 0x81, 0x81
			};

	}
}
