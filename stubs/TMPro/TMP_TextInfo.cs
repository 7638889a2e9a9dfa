// Stand-in for TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo and TMP_MeshInfo (TextMesh Pro
// before 1.0): the layout results of a text. Nothing is laid out or drawn here: the text's
// characters (its rich text tags left out) are listed, none visible, with the <link="id"> spans
// among them; the mesh stays empty.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo meshInfo = new TMP_MeshInfo { uiVertices = new UIVertex[0] };

		internal static TMP_TextInfo Parse(string text)
		{
			TMP_TextInfo info = new TMP_TextInfo();
			List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
			int characters = 0;
			int i = 0;
			while (text != null && i < text.Length)
			{
				int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
				if (close < 0)
				{
					characters++;
					i++;
					continue;
				}
				string tag = text.Substring(i + 1, close - i - 1);
				if (tag.StartsWith("link="))
				{
					TMP_LinkInfo link = new TMP_LinkInfo();
					link.id = tag.Substring(5).Trim('"');
					link.firstCharacterIndex = characters;
					link.color = Color.white;
					links.Add(link);
				}
				else if (tag == "/link" && links.Count > 0)
				{
					TMP_LinkInfo link = links[links.Count - 1];
					link.characterCount = characters - link.firstCharacterIndex;
					links[links.Count - 1] = link;
				}
				i = close + 1;
			}
			info.characterInfo = new TMP_CharacterInfo[characters];
			info.linkInfo = links.ToArray();
			return info;
		}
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
		internal string id;
	}

	public struct TMP_MeshInfo
	{
		public UIVertex[] uiVertices;
	}
}
