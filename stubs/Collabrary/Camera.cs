// Stands in for a webcam driven through the Collabrary library; neither can be had here. It makes
// a plain frame with the time drawn on it, at its frame rate, on the UI thread.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Collabrary
{
	public delegate void CapturedEventHandler(IPhoto frame);

	public class Camera
	{
		const int frameWidth = 320;
		const int frameHeight = 240;

		Timer timer;
		int frameRate;
		IPhoto frame;

		public Camera()
		{
			timer = new Timer();
			timer.Tick += new EventHandler(timer_Tick);
		}

		/// <summary>
		/// Frames a second; 0 stops the camera.
		/// </summary>
		public int FrameRate
		{
			get
			{
				return frameRate;
			}
			set
			{
				frameRate = value;
				if(frameRate > 0)
				{
					timer.Interval = Math.Max(1000 / frameRate, 1);
					timer.Enabled = true;
				}
				else
					timer.Enabled = false;
			}
		}

		/// <summary>
		/// The latest frame.
		/// </summary>
		public IPhoto Frame
		{
			get
			{
				if(frame == null)
					frame = MakeFrame();
				return frame;
			}
		}

		/// <summary>
		/// Raised on the UI thread for each captured frame.
		/// </summary>
		public event CapturedEventHandler Captured;

		private void timer_Tick(object sender, EventArgs e)
		{
			frame = MakeFrame();
			if(Captured != null)
				Captured(frame);
		}

		private static IPhoto MakeFrame()
		{
			Bitmap bitmap = new Bitmap(frameWidth, frameHeight);
			using(Graphics g = Graphics.FromImage(bitmap))
			using(Font font = new Font(FontFamily.GenericSansSerif, 28))
			{
				g.Clear(Color.SteelBlue);
				g.DrawString(DateTime.Now.ToString("HH:mm:ss"), font, Brushes.White, 60, 95);
			}
			return new PhotoClass(bitmap);
		}
	}
}
