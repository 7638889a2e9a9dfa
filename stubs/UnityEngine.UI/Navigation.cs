// Stand-in for UnityEngine.UI.Navigation: how a Selectable hands on the selection.
namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		private Mode m_Mode;
		private Selectable m_SelectOnUp;
		private Selectable m_SelectOnDown;
		private Selectable m_SelectOnLeft;
		private Selectable m_SelectOnRight;

		public Mode mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}

		public Selectable selectOnUp
		{
			get { return m_SelectOnUp; }
			set { m_SelectOnUp = value; }
		}

		public Selectable selectOnDown
		{
			get { return m_SelectOnDown; }
			set { m_SelectOnDown = value; }
		}

		public Selectable selectOnLeft
		{
			get { return m_SelectOnLeft; }
			set { m_SelectOnLeft = value; }
		}

		public Selectable selectOnRight
		{
			get { return m_SelectOnRight; }
			set { m_SelectOnRight = value; }
		}
	}
}
