// Stand-in internals (no engine type): the scene registry, the lifecycle messages and the player
// loop of the engine, in the engine's order: Start, Update, coroutines, LateUpdate, end of frame
// coroutines, then the pending Destroys. EngineHost is the public face for the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's player loop, a frame here has no FixedUpdate, physics, rendering or OnGUI
	/// step: these are its only phases. Idle means no frame is running.
	/// </summary>
	internal enum FramePhase { Idle, Start, Update, Coroutines, LateUpdate, EndOfFrame, Destroy }

	internal static class Engine
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();

		internal static int s_FrameCount;
		internal static float s_Time;
		internal static float s_DeltaTime;
		internal static float s_UnscaledTime;
		internal static float s_UnscaledDeltaTime;
		internal static float s_TimeScale = 1f;
		/// <summary>
		/// Each frame advances game time by this fixed step, unlike Unity, where deltaTime is the
		/// measured wall-clock time of the frame. With 1/30, for example, 30 frames make one second
		/// of game time, at a time scale of 1.
		/// </summary>
		internal static float s_FrameStep = 1f / 30f;
		internal static FramePhase s_Phase = FramePhase.Idle;

		static int s_RealTimeHolds;
		static readonly Stopwatch s_Clock = new Stopwatch();

		// Registry

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static List<GameObject> SceneObjects() { return s_Objects; }

		internal static void AddBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }

		// Destroyed objects compare equal to each other (as in the engine), so lists of them are
		// searched by reference.
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0) list.RemoveAt(i);
		}

		/// <summary>The live behaviours on active objects, in the order they were made.</summary>
		internal static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in s_Behaviours)
			{
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) list.Add(mb);
			}
			return list;
		}

		// Messages

		internal static object Send(MonoBehaviour mb, MethodInfo method, params object[] args)
		{
			if (method == null || mb.m_Destroyed) return null;
			try
			{
				return method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void SendToAll(Func<Messages, MethodInfo> pick, params object[] args)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.m_Awoken) Send(mb, pick(mb.m_Messages), args);
			}
		}

		// Lifecycle

		/// <summary>Awake (once) and OnEnable for a behaviour on an active object.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, mb.m_Messages.Awake);
			}
			if (mb.enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_OnEnableCalled = true;
				Send(mb, mb.m_Messages.OnEnable);
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
			if (mb.enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Send(mb, mb.m_Messages.OnEnable);
			}
			else if (!mb.enabled && mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Send(mb, mb.m_Messages.OnDisable);
			}
		}

		/// <summary>Called after the object's active state (or parent) changed.</summary>
		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Wake(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (child.m_GameObject.activeSelf) Activate(child.m_GameObject);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Send(mb, mb.m_Messages.OnDisable);
				}
				Coroutines.StopAll(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.activeSelf) Deactivate(child.m_GameObject);
			}
		}

		// Destroy

		internal static void Destroy(Object obj, bool immediate)
		{
			if (Object.IsNull(obj)) return;
			if (obj.m_IsAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss (" + obj.name + ")");
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead (" + obj.name + ")");
				return;
			}
			if (immediate) DestroyNow(obj);
			else if (s_PendingDestroy.FindIndex(x => ReferenceEquals(x, obj)) < 0) s_PendingDestroy.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go);
				Transform parent = go.m_Transform.m_Parent;
				if (parent != null) RemoveRef(parent.m_Children, go.m_Transform);
			}
			else if (component != null)
			{
				MonoBehaviour mb = component as MonoBehaviour;
				if (mb != null) DestroyBehaviour(mb);
				RemoveRef(component.m_GameObject.m_Components, component);
				component.m_Destroyed = true;
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) DestroyBehaviour(mb);
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
			RemoveRef(s_Objects, go);
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Send(mb, mb.m_Messages.OnDisable);
			}
			Coroutines.StopAll(mb);
			if (mb.m_Awoken) Send(mb, mb.m_Messages.OnDestroy);
			mb.m_Destroyed = true;
			RemoveRef(s_Behaviours, mb);
		}

		// Player loop

		internal static void Step()
		{
			if (s_Phase != FramePhase.Idle) throw new InvalidOperationException("A frame cannot be run from inside a frame.");
			try
			{
				s_FrameCount++;
				s_UnscaledDeltaTime = s_FrameStep;
				s_DeltaTime = s_FrameStep * s_TimeScale;
				s_UnscaledTime += s_UnscaledDeltaTime;
				s_Time += s_DeltaTime;
				Input.BeginFrame();

				s_Phase = FramePhase.Start;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !mb.m_OnEnableCalled || mb.m_Destroyed) continue;
					mb.m_Started = true;
					IEnumerator routine = Send(mb, mb.m_Messages.Start) as IEnumerator;
					if (routine != null) mb.StartCoroutine(routine);
				}

				s_Phase = FramePhase.Update;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started && mb.m_OnEnableCalled && mb.m_Messages.Update != null) Send(mb, mb.m_Messages.Update);
				}

				s_Phase = FramePhase.Coroutines;
				Coroutines.RunFrame();

				s_Phase = FramePhase.LateUpdate;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started && mb.m_OnEnableCalled && mb.m_Messages.LateUpdate != null) Send(mb, mb.m_Messages.LateUpdate);
				}

				s_Phase = FramePhase.EndOfFrame;
				Coroutines.RunEndOfFrame();

				s_Phase = FramePhase.Destroy;
				while (s_PendingDestroy.Count > 0)
				{
					Object[] pending = s_PendingDestroy.ToArray();
					s_PendingDestroy.Clear();
					foreach (Object obj in pending) DestroyNow(obj);
				}
			}
			finally
			{
				s_Phase = FramePhase.Idle;
			}
			KeepRealTime();
		}

		// While network work is pending, game time may not run ahead of the wall clock, so that
		// timeouts counted in game time are real seconds: each frame then lasts at least its step.
		static void KeepRealTime()
		{
			if (s_RealTimeHolds == 0 && WWW.InFlight == 0)
			{
				s_Clock.Reset();
				return;
			}
			if (s_Clock.IsRunning)
			{
				double rest = s_UnscaledDeltaTime - s_Clock.Elapsed.TotalSeconds;
				if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
			}
			s_Clock.Restart();
		}

		internal static void BeginRealTime() { s_RealTimeHolds++; }

		internal static void EndRealTime() { if (s_RealTimeHolds > 0) s_RealTimeHolds--; }
	}

	/// <summary>The message methods of a behaviour type, found by name at any access level in
	/// the type or its bases (the most derived one wins).</summary>
	internal sealed class Messages
	{
		static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
		static readonly Type[] s_None = new Type[0];
		static readonly Type[] s_Bool = new Type[] { typeof(bool) };

		/// <summary>
		/// Only these messages are looked up. Unity also sends FixedUpdate, OnGUI, collision and
		/// other messages, which this table does not hold.
		/// </summary>
		internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
		internal MethodInfo OnApplicationPause, OnApplicationFocus, OnApplicationQuit;

		internal static Messages For(Type type)
		{
			Messages m;
			if (s_Cache.TryGetValue(type, out m)) return m;
			m = new Messages();
			m.Awake = Find(type, "Awake", s_None);
			m.OnEnable = Find(type, "OnEnable", s_None);
			m.Start = Find(type, "Start", s_None);
			m.Update = Find(type, "Update", s_None);
			m.LateUpdate = Find(type, "LateUpdate", s_None);
			m.OnDisable = Find(type, "OnDisable", s_None);
			m.OnDestroy = Find(type, "OnDestroy", s_None);
			m.OnApplicationPause = Find(type, "OnApplicationPause", s_Bool);
			m.OnApplicationFocus = Find(type, "OnApplicationFocus", s_Bool);
			m.OnApplicationQuit = Find(type, "OnApplicationQuit", s_None);
			s_Cache[type] = m;
			return m;
		}

		/// <summary>A method by name and parameters declared by the type or a base below MonoBehaviour.</summary>
		internal static MethodInfo Find(Type type, string name, Type[] parameters)
		{
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, flags, null, parameters, null);
				if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
			}
			return null;
		}
	}
}
