// Stand-in for UnityEngine.RectTransform: a Transform with a rectangle placed by anchors, pivot
// and size delta in the parent's rectangle (no layout runs here).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		public Vector2 offsetMin
		{
			get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		public Rect rect { get { return LocalRect; } }

		/// <summary>Bottom left, top left, top right, bottom right, in local space.</summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			// Neither corner method checks its array here. A null array, or one with fewer than
			// four elements, throws. Unity instead logs an error and leaves the array as it is.
			Rect r = LocalRect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}
