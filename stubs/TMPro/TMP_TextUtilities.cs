// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro before 1.0): hit tests against laid-out text.
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		/// <summary>
		/// Index of the link under the position, or -1. No text has geometry here, so no link is
		/// ever hit.
		/// </summary>
		public static int FindIntersectingLink(TextMeshProUGUI text, Vector3 position, Camera camera)
		{
			return -1;
		}
	}
}
