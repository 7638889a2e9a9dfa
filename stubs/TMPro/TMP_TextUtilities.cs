// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro before 1.0): hit tests against laid-out text.
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		/// <summary>
		/// Index of the link under the position, or -1. No text has geometry here: the pointer is
		/// on a link while the host's tap on the text names that link (EngineHost.Tap).
		/// </summary>
		public static int FindIntersectingLink(TextMeshProUGUI text, Vector3 position, Camera camera)
		{
			if (Input.TapTarget != text.gameObject)
			{
				return -1;
			}
			TMP_LinkInfo[] links = text.textInfo.linkInfo;
			for (int i = 0; i < links.Length; i++)
			{
				if (links[i].id == Input.TapLink)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
