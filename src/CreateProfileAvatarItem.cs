/*
 * A selectable avatar card on a profile-creation screen. A toggle, usually put in a group with the
 * other cards by SetToggleGroup, marks the chosen card and reports it to the shared parentScreen
 * with a sound. A card can be locked, or shown as loading with a spinning spinner. While it is
 * loading its toggle cannot be clicked, and SetImage ends the loading state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateProfileAvatarItem : BaseAvatarItem 
{
	/// <summary>
	/// Static, so one screen is shared by every card; it must be set before any toggle turns on.
	/// </summary>
	public static CreateProfileAvatarScreen parentScreen;
	
	public int riskImageIndex;
    public RiskUser.SocialNetworkID cardType;
	
	private HoverToggle 		checkedToggle;
	private Image 				checkedImage;
	private Image               toggleOffImage;
	private Image				lockedImage;
    private Image               spinner;

    public override void Init()
    {
        base.Init();

		lockedImage = gameObject.Get<Image>("Locked");

        checkedToggle = gameObject.Get<HoverToggle>("Toggle");
        checkedToggle.onValueChanged.AddListener(TogglePressed);
        toggleOffImage = gameObject.Get<Image>("Toggle/Off");
        checkedImage = gameObject.Get<Image>("Check");

        spinner = gameObject.Get<Image>("image/spinner");
        spinner.enabled = false;

        SetupHoverButton(checkedToggle);
        checkedToggle.hover.isGlowEffect = false;
        checkedImage.enabled = false;
    }

	public void SetLocked(bool locked)
	{
		lockedImage.enabled = locked;
		checkedToggle.enabled = !locked;
		// A locked card shows neither the check mark nor the off graphic; an unlocked card shows
		// exactly one, matching the toggle state.
		checkedImage.enabled = !locked && checkedToggle.isOn;
		toggleOffImage.gameObject.SetActive(!locked && !checkedToggle.isOn);
    }


    private void TogglePressed(bool on)
    {
        toggleOffImage.gameObject.SetActive(!checkedToggle.isOn);
        checkedImage.enabled = checkedToggle.isOn;

        // Only turning on notifies the screen; a card switched off by its group just updates its
        // visuals.
        if(on)
        {
            parentScreen.CardSelected(this);
			Data.audio.sfx_UiSelectAvatarPopUp.Play();
        }
	}
	
	public void SetToggleGroup(ref ToggleGroup group)
	{
		checkedToggle.group = group;
	}
	
	public void Deselect()
	{
		checkedToggle.isOn = false;
	}

    public bool IsLocked()
    {
        // A card still waiting for its image also counts as locked.
        return lockedImage.enabled || spinner.enabled;
    }

    public override void SetImage(Texture2D texture)
    {
        base.SetImage(texture);
        spinner.enabled = false;
        checkedToggle.interactable = true;
    }

    public void EnableSpinner()
    {
        spinner.enabled = true;
        checkedToggle.interactable = false;
    }

    private void Update()
    {
        if(spinner.enabled)
        {
            // 360 degrees per second in unscaled time, so the spinner keeps turning while
            // Time.timeScale is zero.
            spinner.transform.Rotate(0, 0, 360 * Time.unscaledDeltaTime);
        }
    }
}
