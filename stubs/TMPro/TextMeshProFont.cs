// Stand-in for TMPro.TextMeshProFont (TextMesh Pro before 1.0): a font asset; only its identity
// and name matter here.
namespace TMPro
{
	public class TextMeshProFont : UnityEngine.ScriptableObject
	{
	}
}
