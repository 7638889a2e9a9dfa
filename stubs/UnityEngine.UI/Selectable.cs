// Stand-in for UnityEngine.UI.Selectable: the base of the interactive UI controls. It holds
// interactable, navigation, transition and target graphic, takes the selection on pointer down and
// follows explicit navigation on a move; there is no visual state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		[SerializeField]
		private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
		[SerializeField]
		private Transition m_Transition = Transition.ColorTint;
		[SerializeField]
		private bool m_Interactable = true;
		[SerializeField]
		private Graphic m_TargetGraphic;

		public Navigation navigation
		{
			get { return m_Navigation; }
			set { m_Navigation = value; }
		}

		public Transition transition
		{
			get { return m_Transition; }
			set { m_Transition = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				// A control that can no longer be used gives up the selection.
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null)
			{
				m_TargetGraphic = GetComponent<Graphic>();
			}
		}

		/// <summary>
		/// False when the control or any enabled CanvasGroup above it is not interactable.
		/// </summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			// Parent CanvasGroups are walked until none is left; this stub never stops at a group
			// that ignores parent groups, as Unity does.
			Transform t = transform;
			while (t != null)
			{
				CanvasGroup group = t.GetComponentInParent<CanvasGroup>();
				if (group == null)
				{
					break;
				}
				if (group.enabled && !group.interactable)
				{
					return false;
				}
				t = group.transform.parent;
			}
			return true;
		}

		public Selectable FindSelectableOnLeft()
		{
			// Only explicit navigation finds a neighbour in this stub; Unity's automatic,
			// horizontal and vertical modes search nearby selectables, but here they give null.
			return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null;
		}

		public Selectable FindSelectableOnRight()
		{
			return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null;
		}

		public Selectable FindSelectableOnUp()
		{
			return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null;
		}

		public Selectable FindSelectableOnDown()
		{
			return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
			{
				return;
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			switch (eventData.moveDir)
			{
				case MoveDirection.Right:
					Navigate(eventData, FindSelectableOnRight());
					break;
				case MoveDirection.Up:
					Navigate(eventData, FindSelectableOnUp());
					break;
				case MoveDirection.Left:
					Navigate(eventData, FindSelectableOnLeft());
					break;
				case MoveDirection.Down:
					Navigate(eventData, FindSelectableOnDown());
					break;
			}
		}

		private void Navigate(AxisEventData eventData, Selectable selectable)
		{
			// The move's data goes along, so the new selection sees the direction in OnSelect.
			if (selectable != null && selectable.IsActive())
			{
				EventSystem.current.SetSelectedGameObject(selectable.gameObject, eventData);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Any pointer button selects here; Unity's Selectable reacts only to the left button.
			if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}
}
