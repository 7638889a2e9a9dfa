/*
 * Base class for cards that show an avatar icon. Init must run first to find the icon under a
 * fixed child path. After that, GetImage and SetImage substitute the "AvatarMissing" texture
 * whenever there is no texture. Subclasses share the hover setup here.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseAvatarItem : MonoBehaviour 
{
    protected RawImage  iconImage;

    public virtual void Init()
    {
        iconImage = gameObject.Get<RawImage>("image/mask/iconImage");
    }

    protected void SetupHoverButton(HoverButton b)
    {
        SetupHover(b.hover);
    }

    protected void SetupHoverButton(HoverToggle b)
    {
        SetupHover(b.hover);
    }

    protected void SetupHover(HoverSelectable hover)
    {
        // Hover also scales the card's own Image, by 1.1 on both hover and pulse.
        hover.extraScaleGraphic = GetComponent<Image>();
        hover.scaleHover = 1.1f;
        hover.scalePulse = 1.1f;
    }

    public Texture2D GetImage()
    {
        if(iconImage.texture == null)
        {
            iconImage.texture = Assets.Get<Texture2D>("AvatarMissing");
        }
        return (Texture2D)iconImage.texture;
    }

    public virtual void SetImage(Texture2D texture)
    {
        if(texture == null)
        {
            texture = Assets.Get<Texture2D>("AvatarMissing");
        }

        iconImage.texture = texture;
    }
}
