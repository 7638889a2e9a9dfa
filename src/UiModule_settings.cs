/*
 * Runs the in-game settings tray. Init looks up the tray's buttons, sliders and toggles by child
 * path and wires them so that sliders write straight into the Sfx volumes and toggles write
 * straight into Settings flags. Enter copies the Settings flags back into the toggles. OnOpenTray
 * reloads the slider values, shows the pause button only for setups that are not online, and
 * adjusts the surrounding overlay, which OnCloseTray undoes. Quit goes through a confirmation
 * popup before GameManager.Quit, and AutoSelectClose supplies targets for directional navigation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiModule_settings : UiModule
{
    private Button btnPause;
    private Button btnQuit;
    private DepressButton btnClose;
    private Slider sliderSfx;
    private Slider sliderMusic;
    private Toggle toggleConfirmPhase;
    private Toggle toggleTurnVibration;
    private Toggle toggleShowTerritoryNames;

    public override void Init()
    {
        // Enter and OnOpenTray use every field assigned here, so Init has to run before either of
        // them.
        btnPause = Get<Button>(go, "Container/btnPause");
        (btnPause as HoverButton).hover.selectedGraphic = btnPause.GetComponent<Image>();
        btnPause.onClick.AddListener(OnClickPause);

        btnQuit = Get<Button>(go, "Container/btnQuit");
        (btnQuit as HoverButton).hover.selectedGraphic = btnQuit.GetComponent<Image>();
        btnQuit.onClick.AddListener(OnClickQuit);

        sliderSfx = Get<Slider>(go, "Container/sliderSfx");
        sliderSfx.onValueChanged.AddListener(SfxChanged);

        sliderMusic = Get<Slider>(go, "Container/sliderMusic");
        sliderMusic.onValueChanged.AddListener(MusicChanged);

        toggleConfirmPhase = Get<Toggle>(go, "Container/endPhase/toggleEndPhase");
        // Toggles write to Settings on every change. Unity also raises onValueChanged when Enter
        // assigns a different isOn, which writes the same value back.
        toggleConfirmPhase.onValueChanged.AddListener((bool on) => { Settings.confirmEndPhase = on; });

        toggleTurnVibration = Get<Toggle>(go, "Container/turnVibration/toggleVibration");
        toggleTurnVibration.onValueChanged.AddListener((bool on) => { Settings.turnVibration = on; });

        toggleShowTerritoryNames = Get<Toggle>(go, "Container/showTerritoryNames/toggleTerritoryNames");
        toggleShowTerritoryNames.onValueChanged.AddListener((bool on) => { Settings.territoryNames = on; });

        btnClose = Get<DepressButton>(go, "Container/btnClose");
        btnClose.hover.selectedGraphic = btnClose.GetComponent<Image>();
        btnClose.onClick.AddListener(() => {
            Data.audio.sfx_UiRedCloseButton.Play();
            CloseTray();
        });

        // Directional input that reaches the AutoSelect child is resolved by AutoSelectClose.
        Get<AutoSelectOther>(go, "Container/AutoSelect").ProcessDirectionCallback += AutoSelectClose;
    }

    public override void Enter()
    {
        base.Enter();
        // Pause is shown here unconditionally. OnOpenTray hides it again for online setups.
        btnPause.gameObject.SetActive(true);
        toggleConfirmPhase.isOn = Settings.confirmEndPhase;
        toggleTurnVibration.isOn = Settings.turnVibration;
        toggleShowTerritoryNames.isOn = Settings.territoryNames;
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray();
        UiManager.game.SetHelpVisible(false);
        UiManager.game.units.CloseIfOptional();
        UiManager.overlay.cast.SetVisible(true);
        UiManager.overlay.title.Open(true, Data.copy.ui_game_settings_title);
        UiManager.game.action.ClearScreen();

        // Online, pause is hidden and quit sits at x = 0. Offline, pause is visible and quit moves
        // to x = 200. Both use y = -130.
        if (Config.SetupIsOnline)
        {
            btnPause.gameObject.SetActive(false);
            btnQuit.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -130);
        }
        else
        {
            btnPause.gameObject.SetActive(true);
            btnQuit.GetComponent<RectTransform>().anchoredPosition = new Vector2(200, -130);
        }

        // Assigning a different value raises SfxChanged or MusicChanged, which writes the same
        // volume back into Sfx.
        sliderSfx.value = Sfx.volumeSfx;
        sliderMusic.value = Sfx.volumeMusic;

        Data.audio.sfx_GameSettingsAppear.Play();

        UiManager.game.tutorial.Show(Data.tutorial.tutorial_settingsTray, null);
    }

    public override void OnCloseTray()
    {
        base.OnCloseTray();
        Data.audio.sfx_GameSettingsDisappear.Play();

        UiManager.game.SetHelpVisible(true);
        UiManager.overlay.cast.SetVisible(false);
        UiManager.overlay.title.Close();
        UiManager.overlay.SetHelpVisible(true);
    }

    private void SfxChanged(float value)
    {
        Sfx.volumeSfx = value;
        Data.audio.sfx_UiSliderClick.Play();
    }

    private void MusicChanged(float value)
    {
        Sfx.volumeMusic = value;
        Data.audio.sfx_UiSliderClick.Play();
    }

    public void OnClickQuit()
    {
        Data.audio.sfx_UiSmallButton.Play();
        UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, OnConfirmQuit, Data.copy.popup_gameExitGame);
    }

    private void OnClickPause()
    {
        Data.audio.sfx_UiSmallButton.Play();
        // The pause is sent through NetworkRisk for the device player's index first, and then
        // applied to the local pause UI.
        NetworkRisk.SetPause(GameManager.game.playerDevice.idxPlayer, true);
        UiManager.game.pause.SetPause(GameManager.game.playerDevice, true);
    }

    private void OnConfirmQuit(UiModule_popup.eResponse response)
    {
        // Any response other than confirm leaves the game running.
        if (response == UiModule_popup.eResponse.confirm)
            GameManager.Quit();
    }

    /// <summary>
    /// Left and Up lead to the close button. Right and Down lead to pause, or to quit when pause is
    /// hidden (online). Any other direction returns null.
    /// </summary>
    private Selectable AutoSelectClose(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Left:
            case MoveDirection.Up:
                return btnClose;

            case MoveDirection.Right:
            case MoveDirection.Down:
                if (btnPause.gameObject.activeSelf)
                    return btnPause;
                else
                    return btnQuit;
        }

        return null;
    }
}
