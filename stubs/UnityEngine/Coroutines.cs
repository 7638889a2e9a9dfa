// Stand-in for UnityEngine.Coroutine and the yield instructions (YieldInstruction,
// WaitForSeconds, WaitForEndOfFrame, WaitUntil, WaitWhile), with the scheduler that runs the
// coroutines of the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waits until the predicate is true (checked once a frame).</summary>
	public sealed class WaitUntil : IEnumerator
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

		public object Current { get { return null; } }
		/// <summary>
		/// WaitUntil here, like WaitWhile below, is a bare IEnumerator rather than a
		/// CustomYieldInstruction as in Unity, so it has no keepWaiting property. When it is
		/// yielded, the scheduler runs it as a nested routine: it calls MoveNext once at the yield
		/// and then once a frame until the call returns false.
		/// </summary>
		public bool MoveNext() { return !m_Predicate(); }
		public void Reset() { }
	}

	/// <summary>Waits while the predicate is true (checked once a frame).</summary>
	public sealed class WaitWhile : IEnumerator
	{
		readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

		public object Current { get { return null; } }
		public bool MoveNext() { return m_Predicate(); }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Routine, Poll }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_Frame;
		internal float m_Until;
		internal Func<bool> m_Ready;
		// The coroutine made for a yielded IEnumerator: it stops with this one.
		internal Coroutine m_Nested;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Routine = routine;
			owner.m_Coroutines.Add(c);
			s_Running.Add(c);
			Resume(c);
			return c;
		}

		static void Resume(Coroutine c)
		{
			if (c.m_Done) return;
			bool more;
			try
			{
				more = c.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (c.m_Done) return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object yielded = c.m_Routine.Current;
			c.m_Frame = Engine.s_FrameCount + 1;
			if (yielded is WaitForSeconds)
			{
				c.m_Wait = Coroutine.Wait.Seconds;
				c.m_Until = Engine.s_Time + ((WaitForSeconds)yielded).m_Seconds;
			}
			else if (yielded is WaitForEndOfFrame)
			{
				c.m_Wait = Coroutine.Wait.EndOfFrame;
				bool thisFrame = Engine.s_Phase != FramePhase.Idle && Engine.s_Phase < FramePhase.EndOfFrame;
				c.m_Frame = thisFrame ? Engine.s_FrameCount : Engine.s_FrameCount + 1;
			}
			else if (yielded is Coroutine)
			{
				WaitFor(c, (Coroutine)yielded);
			}
			else if (yielded is IEnumerator)
			{
				// A nested routine that ends at once lets this one go on next frame.
				Coroutine nested = Start(c.m_Owner, (IEnumerator)yielded);
				c.m_Wait = Coroutine.Wait.Frame;
				if (nested == null || nested.m_Done) return;
				c.m_Nested = nested;
				WaitFor(c, nested);
			}
			else if (yielded is WWW)
			{
				WWW www = (WWW)yielded;
				c.m_Wait = Coroutine.Wait.Poll;
				c.m_Ready = () => www.isDone;
			}
			else if (yielded is AsyncOperation)
			{
				AsyncOperation op = (AsyncOperation)yielded;
				c.m_Wait = Coroutine.Wait.Poll;
				c.m_Ready = () => op.isDone;
			}
			else
			{
				// null, 0 and anything else: the next frame.
				c.m_Wait = Coroutine.Wait.Frame;
			}
		}

		static void WaitFor(Coroutine c, Coroutine other)
		{
			if (other.m_Done)
			{
				c.m_Wait = Coroutine.Wait.Frame;
				return;
			}
			c.m_Wait = Coroutine.Wait.Routine;
			other.m_Waiters.Add(c);
		}

		static void Finish(Coroutine c)
		{
			End(c);
			foreach (Coroutine waiter in c.m_Waiters.ToArray())
			{
				if (waiter.m_Done || waiter.m_Wait != Coroutine.Wait.Routine) continue;
				waiter.m_Nested = null;
				Resume(waiter);
			}
		}

		static void End(Coroutine c)
		{
			c.m_Done = true;
			s_Running.Remove(c);
			c.m_Owner.m_Coroutines.Remove(c);
		}

		internal static void Stop(Coroutine c)
		{
			if (c.m_Done) return;
			End(c);
			if (c.m_Nested != null) Stop(c.m_Nested);
			// A coroutine that waited for this one goes on next frame.
			foreach (Coroutine waiter in c.m_Waiters)
			{
				if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Routine)
				{
					waiter.m_Wait = Coroutine.Wait.Frame;
					waiter.m_Frame = Engine.s_FrameCount + 1;
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.m_Coroutines.ToArray()) Stop(c);
		}

		/// <summary>The coroutine step of a frame (after Update).</summary>
		internal static void RunFrame()
		{
			int frame = Engine.s_FrameCount;
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done) continue;
				bool ready;
				switch (c.m_Wait)
				{
					case Coroutine.Wait.Frame: ready = frame >= c.m_Frame; break;
					case Coroutine.Wait.Seconds: ready = frame >= c.m_Frame && Engine.s_Time >= c.m_Until; break;
					case Coroutine.Wait.Poll: ready = c.m_Ready(); break;
					default: ready = false; break;
				}
				if (ready) Resume(c);
			}
		}

		/// <summary>The end of a frame: WaitForEndOfFrame resumes.</summary>
		internal static void RunEndOfFrame()
		{
			int frame = Engine.s_FrameCount;
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (!c.m_Done && c.m_Wait == Coroutine.Wait.EndOfFrame && frame >= c.m_Frame) Resume(c);
			}
		}
	}
}
