// Stand-in for Spine's SkeletonDataAsset: the asset that holds an avatar's skeleton animation data.
// Nothing reads its content here: Resources.Load gives a blank one, and only its name is used.
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
}
