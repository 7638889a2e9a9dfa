// Stand-in for UnityEngine.CanvasRenderer (the engine's UI module): holds the alpha and the
// vertices a graphic hands it; nothing is drawn.
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		private float m_Alpha = 1f;
		private UIVertex[] m_Vertices = new UIVertex[0];

		public float GetAlpha()
		{
			return m_Alpha;
		}

		public void SetAlpha(float alpha)
		{
			m_Alpha = alpha;
		}

		public void SetVertices(UIVertex[] vertices, int size)
		{
			m_Vertices = new UIVertex[size];
			System.Array.Copy(vertices, m_Vertices, size);
		}
	}
}
