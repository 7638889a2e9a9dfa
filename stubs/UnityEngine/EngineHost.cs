// Stand-in only (no engine type): the host's side of the engine, for the start program and the
// tests. The engine is the host of the game, so something must run its frames and deliver what
// a device would:
//   Step()                      runs one frame (Start, Update, coroutines, LateUpdate, end of
//                               frame, pending Destroys); game time advances by frameStep.
//   RunFor(seconds)             runs frames until that much (unscaled) game time has passed.
//   RunUntil(condition, max)    runs frames until the condition holds (true) or max seconds of
//                               game time have passed (false).
//   frameStep                   the game time of one frame (default 1/30 s).
//   MarkScene(root)             makes root and everything below it (now and later) scene objects:
//                               lookups on them that find nothing make blank placeholders
//                               (Transform.Find, GetChild, GetComponent, GetComponentInChildren),
//                               and components put on them start with placeholders in their null
//                               serialized reference fields (those already there get them now).
//   MarkChildrenComplete(go)    go's children are all that the scene has under it: a lookup of
//                               a child it lacks finds nothing (lookups further down still make
//                               placeholders).
//   ScenePlaceholder(requested, placeholder)
//                               the scene's components of the requested type are of the given
//                               subclass: a placeholder made for the requested type is one.
//   SendApplicationPause(bool), SendApplicationFocus(bool)
//                               OnApplicationPause / OnApplicationFocus to every live behaviour.
//   Quit()                      OnApplicationQuit to every live behaviour, then destroys them all.
//   Tap(target, link)           a pointer press (one frame) and release (the next frame) at the
//                               screen centre; meanwhile Physics.RaycastAll hits target, the
//                               pointer down and up events go to target (or the nearest parent
//                               that takes them), and the pointer is on the link of that id in
//                               target's text (none when null).
//   Back()                      the device's back key, down for one frame
//                               (Input.GetKeyDown(KeyCode.Escape)).
//   BeginRealTime(), EndRealTime()
//                               a hold that other stand-ins take while network work is pending:
//                               game time then keeps to the wall clock (as it does while a WWW
//                               is in flight), so timeouts in game time are real seconds.
// Inside this assembly, LiveBehaviours() lists the live behaviours on active objects (the
// stand-ins that call the game by message name, such as Photon's, use it).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float frameStep
		{
			get { return Engine.s_FrameStep; }
			set { Engine.s_FrameStep = value; }
		}

		public static void Step() { Engine.Step(); }

		public static void RunFor(float seconds)
		{
			float end = Engine.s_UnscaledTime + seconds;
			while (Engine.s_UnscaledTime < end - 1e-4f) Engine.Step();
		}

		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Engine.s_UnscaledTime + maxSeconds;
			while (!condition())
			{
				if (Engine.s_UnscaledTime >= end - 1e-4f) return false;
				Engine.Step();
			}
			return true;
		}

		public static void MarkScene(GameObject root)
		{
			root.m_IsScene = true;
			FillFields(root);
		}

		static void FillFields(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is Transform)) Placeholders.FillFields(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) FillFields(child.m_GameObject);
		}

		public static void MarkChildrenComplete(GameObject go) { go.m_ChildrenComplete = true; }

		public static void ScenePlaceholder(Type requested, Type placeholder)
		{
			if (!requested.IsAssignableFrom(placeholder)) throw new ArgumentException(placeholder + " is no " + requested);
			Components.s_SceneTypes[requested] = placeholder;
		}

		public static void SendApplicationPause(bool paused) { Engine.SendToAll(m => m.OnApplicationPause, paused); }

		public static void SendApplicationFocus(bool focus) { Engine.SendToAll(m => m.OnApplicationFocus, focus); }

		public static void Quit()
		{
			Engine.SendToAll(m => m.OnApplicationQuit);
			foreach (GameObject go in Engine.SceneObjects().ToArray())
			{
				if (go.m_Transform.m_Parent == null) Object.DestroyImmediate(go);
			}
		}

		public static void Tap(GameObject target, string link = null)
		{
			Input.QueueTap(target, link);
			PointerEventData pointer = new PointerEventData(EventSystem.current);
			Engine.Step();
			pointer.position = Input.mousePosition;
			SendPointer<IPointerDownHandler>(target, h => h.OnPointerDown(pointer));
			Engine.Step();
			SendPointer<IPointerUpHandler>(target, h => h.OnPointerUp(pointer));
		}

		public static void Back()
		{
			Input.QueueKey(KeyCode.Escape);
			Engine.Step();
		}

		static void SendPointer<T>(GameObject target, Action<T> send) where T : class, IEventSystemHandler
		{
			for (Transform t = target.m_Transform; t != null; t = t.m_Parent)
			{
				if (EventSystem.Execute<T>(t.m_GameObject, send)) return;
			}
		}

		public static void BeginRealTime() { Engine.BeginRealTime(); }

		public static void EndRealTime() { Engine.EndRealTime(); }

		internal static List<MonoBehaviour> LiveBehaviours() { return Engine.LiveBehaviours(); }
	}
}
