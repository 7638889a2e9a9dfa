// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the current selection and sends
// OnDeselect/OnSelect to the handlers on the objects that lose and gain it. There is no input
// module: pointer and navigation events come from the host. One is made on demand when the scene
// has none.
using System;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static EventSystem s_Current;

		private GameObject m_CurrentSelected;
		private bool m_SelectionGuard;

		public static EventSystem current
		{
			get
			{
				if (s_Current == null)
				{
					s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
				}
				return s_Current;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		internal bool alreadySelecting
		{
			get { return m_SelectionGuard; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (s_Current == null)
			{
				s_Current = this;
			}
		}

		protected override void OnDisable()
		{
			if (s_Current == this)
			{
				s_Current = null;
			}
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>
		/// Selects with the data of the event that caused it (a move passes its direction on).
		/// </summary>
		internal void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}

			m_SelectionGuard = true;
			try
			{
				if (selected == m_CurrentSelected)
				{
					return;
				}

				Execute<IDeselectHandler>(m_CurrentSelected, delegate(IDeselectHandler handler) { handler.OnDeselect(pointer); });
				m_CurrentSelected = selected;
				Execute<ISelectHandler>(m_CurrentSelected, delegate(ISelectHandler handler) { handler.OnSelect(pointer); });
			}
			finally
			{
				m_SelectionGuard = false;
			}
		}

		/// <summary>
		/// Sends an event to every component on target that implements T and is active and
		/// enabled, as the engine's event dispatch does. Returns whether any received it.
		/// </summary>
		internal static bool Execute<T>(GameObject target, Action<T> functor) where T : class, IEventSystemHandler
		{
			if (target == null)
			{
				return false;
			}

			bool sent = false;
			Component[] components = target.GetComponentsInChildren<Component>(true);
			for (int i = 0; i < components.Length; i++)
			{
				Component component = components[i];
				T handler = component as T;
				if (handler == null || component.gameObject != target)
				{
					continue;
				}
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
				{
					continue;
				}
				functor(handler);
				sent = true;
			}
			return sent;
		}
	}
}
