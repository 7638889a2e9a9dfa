/*
 * Runs the in-match settings tray: Init looks up every control under "Container" and wires it to a
 * handler, so it must run before Enter or OnOpenTray touch those fields. Enter and OnOpenTray copy
 * the current Settings and Sfx values into the toggles and sliders, and the change handlers write
 * straight back to Settings and Sfx, with no separate save step. Opening the tray also sets up the
 * overlay title, the game-mode badge and pause-button visibility, and closing restores the
 * overlay. Pause, quit and close route to network pause, a quit confirmation popup and CloseTray,
 * and OnAutoSelectClose supplies directional navigation targets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class GameSettings : BaseModule {
	private RectTransform _container;
	private HoverButton _pauseButton;
	private HoverButton _quitButton;
	private DepressButton _closeButton;
	private Image _gameModeBackground;
	private Image _gameModeShadow;
	private TextMeshProUGUI _gameModeLabel;

	private Slider _sliderSfx;
	private Slider _sliderMusic;

	private Toggle _toggleConfirmPhase;
	private Toggle _toggleTurnVibration;
	private Toggle _toggleShowTerritoryNames;

	/// <summary>
	/// Helper whose ProcessDirectionCallback asks this module which control to select when
	/// navigation leaves it in a given direction.
	/// </summary>
	private AutoSelectOther _autoSelect;

	public override void Init() {
		_container = Get<RectTransform>("Container");

		_pauseButton = Get<HoverButton>(_container, "btnPause");
		// Points each button's hover state at the button's own Image, so that image shows the
		// hover and selected look.
		_pauseButton.hover.selectedGraphic = _pauseButton.GetComponent<Image>();
		_pauseButton.onClick.AddListener(OnPauseClick);

		_quitButton = Get<HoverButton>(_container, "btnQuit");
		_quitButton.hover.selectedGraphic = _quitButton.GetComponent<Image>();
		_quitButton.onClick.AddListener(OnQuitClick);

		_closeButton = Get<DepressButton>(_container, "btnClose");
		_closeButton.hover.selectedGraphic = _closeButton.GetComponent<Image>();
		_closeButton.onClick.AddListener(OnCloseClick);

		_gameModeBackground = Get<Image>(_container, "gameMode/top");
		_gameModeShadow = Get<Image>(_container, "gameMode");
		_gameModeLabel = Get<TextMeshProUGUI>(_container, "gameMode/top/text");


		_sliderSfx = Get<Slider>(_container, "sliderSfx");
		_sliderSfx.onValueChanged.AddListener(OnSfxChanged);

		_sliderMusic = Get<Slider>(_container, "sliderMusic");
		_sliderMusic.onValueChanged.AddListener(OnMusicChanged);

		_toggleConfirmPhase = Get<Toggle>(_container, "endPhase/toggleEndPhase");
		_toggleConfirmPhase.onValueChanged.AddListener(OnConfirmPhaseToggled);

		_toggleTurnVibration = Get<Toggle>(_container, "turnVibration/toggleVibration");
		_toggleTurnVibration.onValueChanged.AddListener(OnTurnVibrationToggled);

		_toggleShowTerritoryNames = Get<Toggle>(_container, "showTerritoryNames/toggleTerritoryNames");
		_toggleShowTerritoryNames.onValueChanged.AddListener(OnShowTerritoryNamesToggled);

		_autoSelect = Get<AutoSelectOther>(_container, "AutoSelect");
		_autoSelect.ProcessDirectionCallback += OnAutoSelectClose;

		// On tvOS the vibration row is hidden, the container is shortened to 750, and the
		// territory-names row moves into the vibration row's slot so no gap is left.
		if (Platform.isTvOS) {
			_container.height(750);
			_toggleTurnVibration.transform.parent.gameObject.SetActive(false);
			_toggleShowTerritoryNames.transform.parent.transform.position = _toggleTurnVibration.transform.parent.gameObject.transform.position;
		}
	}

	public override void Enter() {
		base.Enter();

		_pauseButton.Show();

		// The toggles are synced only off tvOS; on tvOS the hidden vibration row and the toggles
		// keep whatever state they already had.
		if (!Platform.isTvOS) {
			// Assigning isOn raises the toggle's onValueChanged when the value changes, which runs
			// the matching handler and writes the same value back to Settings.
			_toggleConfirmPhase.isOn = Settings.confirmEndPhase;
			_toggleTurnVibration.isOn = Settings.turnVibration;
			_toggleShowTerritoryNames.isOn = Settings.territoryNames;
		}
	}

	public override void OnOpenTray() {
		base.OnOpenTray();

		UIManager.game.SetHelpVisible(false);
		UIManager.game.units.CloseIfOptional();
		UIManager.overlay.cast.SetVisible(true);
		UIManager.overlay.title.Open(true, Data.copy.ui_game_settings_title);
		UIManager.game.action.ClearScreen();

		GameManager.eGameMode pGameMode = GameManager.gameMode;
		Config.SetGameModeColour(_gameModeBackground, GameManager.gameMode);
		// Copy key is "eGameMode_" followed by the enum member's name, so each game mode needs a
		// matching entry in Data.copy.
		_gameModeLabel.text = Data.copy["eGameMode_" + Enum.GetName(typeof(GameManager.eGameMode), pGameMode)].copy;
		_gameModeLabel.outlineColor = Config.GetGameModeOutlineColor(pGameMode);

		// Pause is unavailable in online setups, so the button is hidden there and shown
		// otherwise.
		_pauseButton.SetVisible(!Config.SetupIsOnline);
		if (Config.SetupIsOnline) {
			_pauseButton.Hide();
		} else {
			_pauseButton.Show();
		}

		// Setting a slider's value raises onValueChanged when it differs from the current value,
		// so opening the tray can play the slider click once and rewrite the same volume.
		_sliderSfx.value = Sfx.volumeSfx;
		_sliderMusic.value = Sfx.volumeMusic;
		Data.audio.sfx_GameSettingsAppear.Play();

		// On tvOS and standalone the close button gets initial focus, so controller or keyboard
		// navigation has a starting point.
		if (Platform.isTvOS || Platform.isStandalone) {
			_closeButton.Select();
		}

		UIManager.game.tutorial.Show(Data.tutorial.tutorial_settingsTray);
	}

	public override void OnCloseTray() {
		base.OnCloseTray();

		Data.audio.sfx_GameSettingsDisappear.Play();
		UIManager.game.SetHelpVisible(true);
		UIManager.overlay.cast.SetVisible(false);
		UIManager.overlay.title.Close();
		UIManager.overlay.SetHelpVisible(true);
	}

	public void OnQuitClick() {
		Data.audio.sfx_UiSmallButton.Play();
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnConfirmQuit, Data.copy.popup_gameExitGame);
	}

	private void OnPauseClick() {
		Data.audio.sfx_UiSmallButton.Play();
		// Pauses through the network layer by the device player's index and also shows the local
		// pause screen for that player.
		NetworkRisk.SetPause(GameManager.game.devicePlayer.idxPlayer, true);
		UIManager.game.pause.SetPause(GameManager.game.devicePlayer, true);
	}

	/// <summary>
	/// Quits only on an explicit confirm; any other popup response leaves the game running.
	/// </summary>
	private void OnConfirmQuit(OverlayPopup.eResponse response) {
		if (response == OverlayPopup.eResponse.confirm) {
			GameManager.Quit();
		}
	}

	private void OnCloseClick() {
		Data.audio.sfx_UiRedCloseButton.Play();
		CloseTray();
	}

	private void OnSfxChanged(float value) {
		Sfx.volumeSfx = value;
		Data.audio.sfx_UiSliderClick.Play();
	}

	private void OnMusicChanged(float value) {
		Sfx.volumeMusic = value;
		Data.audio.sfx_UiSliderClick.Play();
	}

	private void OnConfirmPhaseToggled(bool isOn) {
		Settings.confirmEndPhase = isOn;
	}

	private void OnTurnVibrationToggled(bool isOn) {
		Settings.turnVibration = isOn;
	}

	private void OnShowTerritoryNamesToggled(bool isOn) {
		Settings.territoryNames = isOn;
	}

	/// <summary>
	/// Left or Up lead to the close button; Right or Down lead to pause, or to quit when pause is
	/// inactive (online setups); any other direction returns null and leaves selection to the
	/// caller.
	/// </summary>
	private Selectable OnAutoSelectClose(AutoSelectOther autoSelector, MoveDirection direction) {
		switch (direction) {
			case MoveDirection.Left:
			case MoveDirection.Up:
				return _closeButton;
			case MoveDirection.Right:
			case MoveDirection.Down:
				if (_pauseButton.gameObject.activeSelf) {
					return _pauseButton;
				} else {
					return _quitButton;
				}
			default:
				return null;
		}
	}
}
