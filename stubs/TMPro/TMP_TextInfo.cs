// Stand-in for TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo and TMP_MeshInfo (TextMesh Pro
// before 1.0): the layout results of a text. Nothing is laid out here, so they stay empty.
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo meshInfo = new TMP_MeshInfo { uiVertices = new UIVertex[0] };
	}

	public struct TMP_CharacterInfo
	{
		public bool isVisible;
		public int vertexIndex;
	}

	public struct TMP_LinkInfo
	{
		public Color color;
		public int firstCharacterIndex;
		public int characterCount;
	}

	public struct TMP_MeshInfo
	{
		public UIVertex[] uiVertices;
	}
}
