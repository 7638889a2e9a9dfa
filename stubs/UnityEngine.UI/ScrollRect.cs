// Stand-in for UnityEngine.UI.ScrollRect: holds its content, the scroll axes and the velocity;
// nothing is laid out or moved by it here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		private RectTransform m_Content;
		[SerializeField]
		private bool m_Horizontal = true;
		[SerializeField]
		private bool m_Vertical = true;
		private Vector2 m_Velocity;

		public RectTransform content
		{
			get
			{
				// The scene is not written, so a scene scroll view has no content assigned; the
				// game's scroll views keep their content as the first child, which stands in.
				if (m_Content == null && gameObject.IsScene)
				{
					m_Content = transform.GetChild(0) as RectTransform;
				}
				return m_Content;
			}
		}

		public bool horizontal
		{
			get { return m_Horizontal; }
		}

		public bool vertical
		{
			get { return m_Vertical; }
		}

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}
	}
}
