// Stands in for the Collabrary library's JPEG codec and byte buffers, which cannot be had here.
// Only what the presence item calls, done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Collabrary
{
	/// <summary>
	/// Bytes that can be stored in the shared dictionary and sent over the network.
	/// </summary>
	[Serializable]
	public class Buffer
	{
		byte[] bytes;

		public Buffer(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] Bytes
		{
			get
			{
				return bytes;
			}
		}
	}

	public interface JPEG
	{
		/// <summary>
		/// The photo as JPEG bytes.
		/// </summary>
		Buffer Compress(IPhoto photo);

		/// <summary>
		/// A new photo from JPEG bytes.
		/// </summary>
		IPhoto Decompress(Buffer buffer);
	}

	public class JPEGClass : JPEG
	{
		public Buffer Compress(IPhoto photo)
		{
			using(MemoryStream stream = new MemoryStream())
			{
				((PhotoClass)photo).Bitmap.Save(stream, ImageFormat.Jpeg);
				return new Buffer(stream.ToArray());
			}
		}

		public IPhoto Decompress(Buffer buffer)
		{
			// The bitmap is copied so that it does not depend on the stream.
			using(MemoryStream stream = new MemoryStream(buffer.Bytes))
			using(Image image = Image.FromStream(stream))
			{
				return new PhotoClass(new Bitmap(image));
			}
		}
	}
}
