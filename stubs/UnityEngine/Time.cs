// Stand-in for UnityEngine.Time: game time advances by a fixed step per frame
// (EngineHost.frameStep), scaled by timeScale for time and deltaTime.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return Engine.s_Time; } }
		public static float deltaTime { get { return Engine.s_DeltaTime; } }
		public static float unscaledTime { get { return Engine.s_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return Engine.s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return Engine.s_UnscaledTime; } }

		public static float timeScale
		{
			get { return Engine.s_TimeScale; }
			set { Engine.s_TimeScale = value < 0f ? 0f : value; }
		}
	}
}
