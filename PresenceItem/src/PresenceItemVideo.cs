using Collabrary;

namespace PresenceItem
{
	public partial class PresenceItem
	{
		// Starts the user's camera; each captured frame is published as the snapshot.
		private void StartVideo()
		{
			camera = new Camera();
			camera.Captured += new CapturedEventHandler(camera_Captured);
			camera.FrameRate = 1;
		}
	}
}
