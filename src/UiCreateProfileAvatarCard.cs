/*
 * Selectable avatar card on the profile-creation screen, grouped through a ToggleGroup. Turning it
 * on shows the check mark, reports the card to the static parentScreen and plays a sound. A card
 * counts as locked while its lock image or its spinner is shown. EnableSpinner blocks input until
 * SetImage delivers a texture, and Update turns the spinner in the meantime.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AI;
using PlayFab.DataModels;
using PlayFab.ClientModels;
using GameEngine;

public class UiCreateProfileAvatarCard : BaseAvatarCard
{

	/// <summary>
	/// Static, so every card reports to the same screen, and it must be set before any toggle turns
	/// on.
	/// </summary>
	public static Ui_createProfileAvatar parentScreen;
	public int riskImageIndex;
	public RiskUser.SocialNetworkID cardType;

	private HoverToggle checkedToggle;
	private Image checkedImage;
	private Image toggleOffImage;
	private Image lockedImage;
	private Image spinner;

	public override void Init()
	{
		base.Init();

		this.lockedImage = Ui_BaseCore.Get<Image>(this.gameObject, "Locked");
		this.checkedToggle = Ui_BaseCore.Get<HoverToggle>(this.gameObject, "Toggle");
		this.checkedToggle.onValueChanged.AddListener(this.TogglePressed);
		this.toggleOffImage = Ui_BaseCore.Get<Image>(this.gameObject, "Toggle/Off");
		this.checkedImage = Ui_BaseCore.Get<Image>(this.gameObject, "Check");
		this.spinner = Ui_BaseCore.Get<Image>(this.gameObject, "image/spinner");
		this.spinner.enabled = false;

		SetupHoverButton(this.checkedToggle);
		this.checkedToggle.hover.isGlowEffect = false;
		this.checkedImage.enabled = false;
	}

	public void SetLocked(bool locked)
	{
		this.lockedImage.enabled = locked;
		this.checkedToggle.enabled = !locked;
		// The check mark shows only when the card is unlocked and its toggle is on. The off image
		// shows only when the card is unlocked and its toggle is off.
		this.checkedImage.enabled = !locked && this.checkedToggle.isOn;
		this.toggleOffImage.gameObject.SetActive(!locked && !this.checkedToggle.isOn);
	}

	private void TogglePressed(bool on)
	{ 
		//set state
		this.toggleOffImage.gameObject.SetActive(!this.checkedToggle.isOn);
		this.checkedImage.enabled = this.checkedToggle.isOn; 
	
		//play sound
		if (on)
		{
			parentScreen.CardSelected(this);
			Data.audio.sfx_UiSelectAvatarPopUp.Play();
		}
	}

	public void SetToggleGroup( ref ToggleGroup group )
	{ 
		this.checkedToggle.group = group;
	}

	public void Deselect()
	{
		this.checkedToggle.isOn = false;
	}

	public bool IsLocked()
	{
		return this.lockedImage.enabled || this.spinner.enabled;
	}


	public override void SetImage(Texture2D texture)
	{
		base.SetImage(texture);
		this.spinner.enabled = false;
		this.checkedToggle.interactable = true;
	}

	public void EnableSpinner()
	{
		this.spinner.enabled = true;
		this.checkedToggle.interactable = false;
	}

	void Update()
	{

		if (this.spinner.enabled)
		{
			// Unscaled time keeps the spin at one full turn per second even when the time scale is
			// slowed or paused.
			this.spinner.transform.Rotate(0, 0, 360 * Time.unscaledDeltaTime);
		}
	}

}
