/*
 * Popup for an active cast connection. Its slider starts from Settings.CCInsetAmount on each open
 * and sends changes to UiChromecast.SetScreenInset; its button disconnects and closes the popup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupContent_castConnected : PopupContent
{
    private Slider sliderSfx;

    public override void Init()
    {
		base.Init();

        Get<Button>(gameObject, "btnDisconnect").onClick.AddListener(OnClickDisconnect);
        sliderSfx = Get<Slider>(gameObject, "sliderSfx");
        sliderSfx.onValueChanged.AddListener(OnVolumeChanged);
    }

    public override void OnOpen()
    {
        base.OnOpen();

        // A changed value fires onValueChanged, which also plays the click sound.
        sliderSfx.value = Settings.CCInsetAmount;
    }

    private void OnVolumeChanged(float value)
    {
        UiChromecast.SetScreenInset(value);
		Data.audio.sfx_UiSliderClick.Play();
    }

    private void OnClickDisconnect()
    {
        UiChromecast.Disconnect();
        UiManager.overlay.popup.Close();
    }
}
