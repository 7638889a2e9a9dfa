// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: a list of listeners called in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		private List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_Calls.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		public void Invoke()
		{
			// A copy is walked, so a listener may add or remove listeners while this runs.
			UnityAction[] calls = m_Calls.ToArray();
			for (int i = 0; i < calls.Length; i++)
			{
				calls[i]();
			}
		}
	}

	// The engine of that era made this class abstract; it is left concrete here so that plug-in
	// stand-ins can hold one without declaring a subclass.
	public class UnityEvent<T0>
	{
		private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			m_Calls.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		public void Invoke(T0 arg0)
		{
			UnityAction<T0>[] calls = m_Calls.ToArray();
			for (int i = 0; i < calls.Length; i++)
			{
				calls[i](arg0);
			}
		}
	}
}
