// Stand-in for UnityEngine.Bounds: an axis-aligned box (centre and half size).
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		/// <summary>
		/// Internal in this stub, unlike Unity, where this constructor is public.
		/// </summary>
		internal Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 size { get { return m_Extents * 2f; } }

		public void Encapsulate(Bounds bounds)
		{
			Vector3 min = Min(m_Center - m_Extents, bounds.m_Center - bounds.m_Extents);
			Vector3 max = Max(m_Center + m_Extents, bounds.m_Center + bounds.m_Extents);
			m_Center = (min + max) * 0.5f;
			m_Extents = (max - min) * 0.5f;
		}

		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
	}
}
