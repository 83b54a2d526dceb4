// Stands in for the Collabrary library's photos, which cannot be had here. Only what the presence
// item calls, done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Collabrary
{
	/// <summary>
	/// A picture held in memory.
	/// </summary>
	public interface IPhoto
	{
		int Width { get; }
		int Height { get; }

		/// <summary>
		/// A GDI bitmap handle of the picture, for Image.FromHbitmap.
		/// </summary>
		IntPtr Hbitmap { get; }

		/// <summary>
		/// Reads the picture from an image file; throws if the file is not an image.
		/// </summary>
		void Load(string fileName);

		/// <summary>
		/// Scales the picture to width × height, smoothly or not.
		/// </summary>
		void Resize(int width, int height, bool smooth);

		/// <summary>
		/// A new photo of the given rectangle; a width or height of 0 reaches the picture's edge,
		/// so Copy(0, 0, 0, 0, 0) copies the whole photo. The last argument is not used here.
		/// </summary>
		IPhoto Copy(int x, int y, int width, int height, int flags);
	}

	public interface Photo : IPhoto
	{
	}

	public class PhotoClass : Photo
	{
		Bitmap bitmap;

		public PhotoClass()
		{
		}

		internal PhotoClass(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		internal Bitmap Bitmap
		{
			get
			{
				return bitmap;
			}
		}

		public int Width
		{
			get
			{
				return bitmap == null ? 0 : bitmap.Width;
			}
		}

		public int Height
		{
			get
			{
				return bitmap == null ? 0 : bitmap.Height;
			}
		}

		public IntPtr Hbitmap
		{
			get
			{
				return bitmap.GetHbitmap();
			}
		}

		public void Load(string fileName)
		{
			// The file is copied into a new bitmap so it is not kept open.
			using(Image image = Image.FromFile(fileName))
			{
				bitmap = new Bitmap(image);
			}
		}

		public void Resize(int width, int height, bool smooth)
		{
			// A bitmap has at least one pixel each way.
			Bitmap resized = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
			using(Graphics g = Graphics.FromImage(resized))
			{
				g.InterpolationMode = smooth ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
				g.DrawImage(bitmap, 0, 0, resized.Width, resized.Height);
			}
			bitmap.Dispose();
			bitmap = resized;
		}

		public IPhoto Copy(int x, int y, int width, int height, int flags)
		{
			if(width == 0)
				width = bitmap.Width - x;
			if(height == 0)
				height = bitmap.Height - y;
			return new PhotoClass(bitmap.Clone(new Rectangle(x, y, width, height), bitmap.PixelFormat));
		}
	}
}
