// Stand-in for UnityEngine.Input (with Touch, TouchPhase and KeyCode): there is no keyboard,
// controller or touch screen here. The only key is the device's back key (Escape), down for one
// frame when the host presses it (EngineHost.Back). The only pointer is the host's tap
// (EngineHost.Tap): the mouse button goes down on one frame at the screen centre and up on the
// next, over the tapped object (and the link of its text that the tap names); as on the device's
// touch screen it is also one touch there, began on the first frame and ended on the next.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		E = 101,
		K = 107,
		L = 108,
		P = 112,
		T = 116,
		Y = 121,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		internal Vector2 m_Position;
		internal TouchPhase m_Phase;

		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return Vector2.zero; } }
		public float deltaTime { get { return 0f; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public static class Input
	{
		enum Tap { None, Pending, Down, Up }

		static Tap s_Tap;
		static GameObject s_TapTarget;
		static string s_TapLink;
		static Vector3 s_MousePosition;
		static KeyCode s_KeyPending;
		static KeyCode s_KeyDown;

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static int touchCount { get { return s_Tap == Tap.Down || s_Tap == Tap.Up ? 1 : 0; } }

		public static Touch[] touches
		{
			get
			{
				if (touchCount == 0) return new Touch[0];
				Touch touch = new Touch();
				touch.m_Position = s_MousePosition;
				touch.m_Phase = s_Tap == Tap.Down ? TouchPhase.Began : TouchPhase.Ended;
				return new Touch[] { touch };
			}
		}

		public static bool GetMouseButton(int button) { return button == 0 && s_Tap == Tap.Down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_Tap == Tap.Down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_Tap == Tap.Up; }
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == s_KeyDown; }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }

		/// <summary>The object that the pointer's ray hits while a tap is on, else null.</summary>
		internal static GameObject TapTarget { get { return s_Tap == Tap.Down || s_Tap == Tap.Up ? s_TapTarget : null; } }

		/// <summary>The id of the link that the pointer is on in the tapped object's text, or null.</summary>
		internal static string TapLink { get { return TapTarget != null ? s_TapLink : null; } }

		internal static void QueueTap(GameObject target, string link)
		{
			s_TapTarget = target;
			s_TapLink = link;
			s_Tap = Tap.Pending;
		}

		internal static void QueueKey(KeyCode key) { s_KeyPending = key; }

		internal static void BeginFrame()
		{
			s_KeyDown = s_KeyPending;
			s_KeyPending = KeyCode.None;
			switch (s_Tap)
			{
				case Tap.Pending:
					s_Tap = Tap.Down;
					s_MousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
					break;
				case Tap.Down:
					s_Tap = Tap.Up;
					break;
				case Tap.Up:
					s_Tap = Tap.None;
					s_TapTarget = null;
					break;
			}
		}
	}
}
