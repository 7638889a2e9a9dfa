/*
 * Shows a player inside a coloured ring, either as an animated character or as a flat image, by
 * toggling which child object is active. The animation object's active flag is the only record of
 * which mode is in use. SetColor reads that flag and rebuilds the character with the new colour,
 * keeping its current avatar and mask value.
 */
using UnityEngine.UI;
using UnityEngine;
using GameEngine;

public class CmpAvatarRing : MonoBehaviour
{
	private CharacterAnimation animation;
	private RawImage avatarImage;
	private Image ringImage;

	public bool UsingImage
	{
		get { return !animation.gameObject.activeSelf; }
	}
	/// <summary>is using animation instead of image</summary>
	public bool UsingAvatar
	{
		get { return animation.gameObject.activeSelf; }
	}

	private void Awake()
	{
		this.ringImage = Ui_BaseCore.Get<Image>(this.gameObject, "ring");
		this.animation = this.GetComponentInChildren<CharacterAnimation>();
		this.avatarImage = this.GetComponentInChildren<RawImage>();
		if (this.animation != null)
			this.animation.SetMaskObjects(this.GetComponentsInChildren<AvatarMaskShow>(true));

	}
	
	public void SetColor( int colorIdx)
	{
		// The int is cast straight to the enum, so 2 picks the colour whose value is 2 and the
		// sprite "ring_ingame_large_2".
		this.SetColor((Config.AvatarColor)colorIdx);
	}

	public void SetColor(Config.AvatarColor color)
	{
		if (this.ringImage != null)
		{
			this.ringImage.sprite = Assets.Get<Sprite>("ring_ingame_large_" + (int)color);
		}

		//if using avatar, then reset it with new color
		if (this.UsingImage == false)
		{
			SetAvatar(this.animation.avatar, color, this.animation.maskValue);
		}
	}

	public void SetAvatarImage(Texture2D image)
	{
		// Hides the character and shows the image's parent, the reverse of what SetAvatar does.
		this.animation.gameObject.SetActive(false);
		this.avatarImage.transform.parent.gameObject.SetActive(true);
		this.avatarImage.texture = image;
	}

	/// <summary> NOTE: mask value defaults to 1 invalidly </summary>
	public void SetAvatar(Player playerGame)
	{
		this.SetAvatar(Data.avatars[playerGame.avatarIdx], (Config.AvatarColor)playerGame.idxColor);
	}

	/// <summary> NOTE: colorId defaults to red invalidly </summary>
	/// <summary> NOTE: mask value defaults to 1 invalidly </summary>
	public void SetAvatar(DAvatar avatar, Config.AvatarColor color = Config.AvatarColor.Red, int maskValue = 1)
	{
		this.animation.gameObject.SetActive(true);
		this.avatarImage.transform.parent.gameObject.SetActive(false);
		this.animation.SetAvatar(avatar, color, maskValue);
	}

	public void UnloadAvatar()
	{
		if (this.avatarImage != null)
			this.avatarImage.texture = null;

		this.animation.ClearAvatarAndTexture();
	}

	public CharacterAnimation Animation()
	{
		return this.animation;
	}

	public void SetDirection(bool left)
	{
		// A scale of -1 on x mirrors the character horizontally, and a scale of one restores it.
		if (left)
		{
			this.animation.transform.localScale = Vector3.one;
		}
		else
		{
			this.animation.transform.localScale = new Vector3(-1, 1, 1);
		}
	}
}
