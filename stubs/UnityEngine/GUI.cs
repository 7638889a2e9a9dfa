// Stand-in for the engine's immediate mode GUI (GUI, GUILayout, GUISkin, GUIStyle,
// GUIStyleState, GUIContent, GUILayoutOption) and the editor Gizmos: nothing is drawn here
// (OnGUI and OnDrawGizmos are never called); the calls keep their state and do nothing else.
namespace UnityEngine
{
	public static class GUI
	{
		static readonly GUISkin s_Skin = new GUISkin();

		public static Color color { get; set; }
		public static GUISkin skin { get { return s_Skin; } }
	}

	public sealed class GUISkin
	{
		readonly GUIStyle m_Label = new GUIStyle();

		public GUIStyle label { get { return m_Label; } }
	}

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public sealed class GUIStyle
	{
		readonly GUIStyleState m_Normal = new GUIStyleState();

		/// <summary>
		/// Unlike Unity, where this constructor is public, game code cannot make a blank style with
		/// new GUIStyle().
		/// </summary>
		internal GUIStyle() { }

		/// <summary>
		/// Copies only fontSize and normal.background, whereas Unity's copy constructor copies
		/// every setting of the other style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			m_Normal.background = other.m_Normal.background;
		}

		public int fontSize { get; set; }
		public GUIStyleState normal { get { return m_Normal; } }
	}

	public sealed class GUIContent
	{
		readonly string m_Text;

		public GUIContent(string text) { m_Text = text; }

		public override string ToString() { return m_Text; }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void FlexibleSpace() { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
