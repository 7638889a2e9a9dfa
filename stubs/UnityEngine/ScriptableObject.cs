// Stand-in for UnityEngine.ScriptableObject: the base of data assets (the Spine stand-in's
// SkeletonDataAsset derives from it); Resources.Load gives a blank one.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
