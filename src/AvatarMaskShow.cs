using UnityEngine;

/// <summary>
/// Marks an object of an avatar ring that is shown only while the ring holds an avatar;
/// CharacterAnimation.SetMaskObjects takes them.
/// </summary>
public class AvatarMaskShow : MonoBehaviour
{
}
