// Stand-in for UnityEngine.UIVertex (the engine's UI module): one vertex of a UI mesh.
namespace UnityEngine
{
	public struct UIVertex
	{
		public Color32 color;
	}
}
