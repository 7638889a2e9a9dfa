/*
 * Popup panel shown while casting: its slider sets the cast screen inset and its button
 * disconnects, then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupContentCastConnected : PopupContent
{
	Slider sliderSfx;

    public override void Init()
	{
		base.Init ();

		BaseCore.Get<Button>(gameObject, "btnDisconnect").onClick.AddListener(OnClickDisconnect);
		sliderSfx = BaseCore.Get<Slider>(gameObject, "sliderSfx");
		
		sliderSfx.onValueChanged.AddListener(OnVolumeChanged);
	}

	public override void OnOpen ()
	{
		base.OnOpen ();

		// Syncs the slider to the stored inset on each open; a changed value also fires
		// OnVolumeChanged and its click sound.
		sliderSfx.value = Settings.CCInsetAmount;
	}

	void OnVolumeChanged(float value)
	{
		UIManagerCast.SetScreenInset (value);
		Data.audio.sfx_UiSliderClick.Play ();
	}

	void OnClickDisconnect()
	{
		UIManagerCast.Disconnect ();
		UIManager.overlay.popup.Close ();
	}
}
