// Stand-in for UnityEngine.Canvas (the engine's UI module): holds how the canvas would be
// rendered; nothing is rendered.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		[SerializeField]
		private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField]
		private Camera m_WorldCamera;
		[SerializeField]
		private float m_PlaneDistance = 100f;
		[SerializeField]
		private bool m_OverrideSorting;
		[SerializeField]
		private int m_SortingOrder;

		public RenderMode renderMode
		{
			get { return m_RenderMode; }
			set { m_RenderMode = value; }
		}

		public Camera worldCamera
		{
			get { return m_WorldCamera; }
			set { m_WorldCamera = value; }
		}

		public float planeDistance
		{
			get { return m_PlaneDistance; }
			set { m_PlaneDistance = value; }
		}

		public bool overrideSorting
		{
			get { return m_OverrideSorting; }
			set { m_OverrideSorting = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		/// <summary>
		/// Layout is not computed here, so there is nothing to bring up to date.
		/// </summary>
		public static void ForceUpdateCanvases()
		{
		}
	}
}
