// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: the base of the drawable UI components.
// It holds colour, material and raycast state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;
		private Material m_Material;
		[SerializeField]
		private bool m_RaycastTarget = true;
		private CanvasRenderer m_CanvasRenderer;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		/// <summary>
		/// Unset, this gives null in this stub, unlike the engine, whose getter falls back to the
		/// graphic's default material.
		/// </summary>
		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null)
				{
					m_CanvasRenderer = gameObject.GetComponent<CanvasRenderer>();
					if (m_CanvasRenderer == null)
					{
						m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
					}
				}
				return m_CanvasRenderer;
			}
		}

		public virtual void SetNativeSize()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
