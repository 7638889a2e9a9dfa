/*
 * Shows a player either as an animated character or as a flat picture inside a coloured ring. It
 * switches mode by activating one child object and hiding the other. Which mode is live is read
 * back from the animation object's active state. Because of this, SetColor recolours the ring and,
 * only in character mode, re-applies the current avatar with the new colour. Awake must have run
 * before any setter is called, because each setter uses the children found there.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarRing : MonoBehaviour 
{
    /// <summary>
    /// True exactly when the animation object is inactive, so it reports picture mode even if no
    /// texture has been assigned yet.
    /// </summary>
    public bool UsingImage { get { return !animation.gameObject.activeSelf; } }
    public bool UsingAvatar { get { return animation.gameObject.activeSelf; } }

    private CharacterAnimation  animation;
    private RawImage            avatarImage;
    private Image               ringImage;

    private void Awake()
    {
        ringImage = gameObject.Get<Image>("ring");
        animation = GetComponentInChildren<CharacterAnimation>();
        avatarImage = GetComponentInChildren<RawImage>();

        if (animation != null)
        {
            // Passing true also collects inactive mask objects, so masks that start hidden can
            // still be driven by the animation.
            animation.SetMaskObjects(GetComponentsInChildren<AvatarMaskShow>(true));
        }
    }

    #region setting avatar visuals
    public void SetColor(int colorIdx)
    {
        SetColor((Config.AvatarColor)colorIdx);
    }

    public void SetColor(Config.AvatarColor color)
    {
        if (ringImage != null)
        {
            Config.SetSpriteColor(ringImage, (int)color);
        }

        if (!UsingImage)
        {
            // Reuses the avatar and mask value the animation already holds, so only the colour
            // changes.
            SetAvatar(animation.avatar, color, animation.maskValue);
        }
    }

    public void SetAvatarImage(Texture2D image)
    {
        animation.gameObject.SetActive(false);
        // The RawImage's parent is toggled rather than the image itself; SetAvatar hides that same
        // parent when returning to character mode.
        avatarImage.transform.parent.gameObject.SetActive(true);
        avatarImage.texture = image;
    }

    public void SetAvatar(Player playerGame)
    {
        SetAvatar(Data.avatars[playerGame.avatarIdx], (Config.AvatarColor)playerGame.idxColor);
    }

    public void SetAvatar(DAvatar avatar, Config.AvatarColor color = Config.AvatarColor.Red, int maskValue = 1)
    {
        animation.gameObject.SetActive(true);
        avatarImage.transform.parent.gameObject.SetActive(false);
        animation.SetAvatar(avatar, color, maskValue);
    }

    public void UnloadAvatar()
    {
        if (avatarImage != null)
        {
            avatarImage.texture = null;
        }
        animation.ClearAvatarAndTexture();
    }
    #endregion

    public CharacterAnimation Animation() { return animation; }

    public void SetDirection(bool left)
    {        
        if (left)
        {
            // Unit scale faces left; any other direction mirrors the character on the X axis.
            animation.transform.localScale = Vector3.one;
        }
        else
        {
            animation.transform.localScale = new Vector3(-1, 1, 1);
        }
    }
}
