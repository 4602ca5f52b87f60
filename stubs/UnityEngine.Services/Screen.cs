// Stand-in for UnityEngine.Screen, Display, Input and Cursor (Unity engine): a 1920x1080 desktop with no keys pressed; settings kept as state.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	public static class Screen
	{
		private static readonly Resolution[] s_resolutions =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1366, height = 768, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 }
		};

		private static Resolution s_current = s_resolutions[s_resolutions.Length - 1];

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();

		// In a window Unity reports the desktop's resolution; full screen, the one set.
		public static Resolution currentResolution => s_current;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen, 0);
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			if (fullscreen)
			{
				s_current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_current.refreshRate };
			}
		}
	}

	public class Display
	{
		public static Display[] displays { get; } = { new Display() };

		public int systemWidth => Screen.currentResolution.width;
		public int systemHeight => Screen.currentResolution.height;

		// Zero means "several displays not supported", so callers use the position they have.
		public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates)
		{
			return Vector3.zero;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306
	}

	// No keyboard, mouse or device here: no key is ever down and the pointer stays at the origin.
	public static class Input
	{
		public static bool anyKeyDown => false;
		public static Vector3 mousePosition => Vector3.zero;
		public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
	}

	public enum CursorMode
	{
		Auto,
		ForceSoftware
	}

	public static class Cursor
	{
		// There is no pointer to draw: the cursor set by the game is not shown.
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
