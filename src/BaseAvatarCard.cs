/*
 * Base for cards that show an avatar texture: Init must run first to find the icon image, and both
 * GetImage and SetImage fall back to the "AvatarMissing" asset when there is no texture.
 */
using UnityEngine;
using UnityEngine.UI;
using AI;
using GameEngine;

public class BaseAvatarCard : MonoBehaviour
{
	protected RawImage iconImage;

	public virtual void Init()
	{
		this.iconImage = Ui_BaseCore.Get<RawImage>(this.gameObject, "image/mask/iconImage");

	}

	protected void SetupHoverButton(HoverButton b)
	{
		this.SetupHover(b.hover);
	}

	protected void SetupHoverButton(HoverToggle b)
	{
		this.SetupHover(b.hover);
	}	

	protected void SetupHover(HoverSelectable hover)
	{
		hover.extraScaleGraphic = this.GetComponent<Image>();
		hover.scaleHover = 1.1f;
		hover.scalePulse = 1.1f;
	}

	public Texture2D GetImage()
	{
		// The fallback is stored in the image, so later calls return that same texture.
		if (iconImage.texture == null)
		{
			iconImage.texture = Assets.Get<Texture2D>("AvatarMissing");
		}

		return (Texture2D)iconImage.texture;
	}


	public virtual void SetImage(Texture2D texture)
	{
		if (texture == null)
			texture = Assets.Get<Texture2D>("AvatarMissing");

		this.iconImage.texture = texture;
	}
}
