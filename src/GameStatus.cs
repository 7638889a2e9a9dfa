/*
 * Drives the current player's status panel: name, avatar, card and troop counts, three phase
 * lights with a blinking highlight, the next and skip buttons, and the "your turn" / "opponent
 * turn" popup. OnUpdateState is the main refresh; it reads GameManager.game.player and game.mode,
 * then calls SetLights, UpdateTray and UpdateTurnPopup, so every visual follows from those two
 * values. Mode 0 gets its own layout, and modes from 1 up each map to light mode-1. The next
 * button goes through an optional confirmation popup into OnNextConfirm, which advances the game
 * and triggers a fresh refresh. The highlight blink is an endless tween pair started in Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class GameStatus : BaseModule {
	public AvatarRing avatar;
	private TextMeshProUGUI _modeLabel;
	private TextMeshProUGUI _playerNameLabel;
	private TextMeshProUGUI _cardCountLabel;
	private RectTransform _playerContainer;
	/// <summary>
	/// Seconds for each half of the highlight blink, so one full off-and-on cycle takes 1 second.
	/// </summary>
	private float _lightBlinkTime;
	/// <summary>
	/// Indexed by mode - 1: mode 1 uses light 0 and mode 3 uses light 2.
	/// </summary>
	private Image[] _lights;
	private Image _panelBackground;
	private Image _aiPanelBackground;
	private Image _buttonRing;

	private Image _troops;
	private TextMeshProUGUI _troopsLabel;

	private Button _nextButton;
	private Button _skipButton;
	/// <summary>
	/// Looping bounce on the next icon, built once and then paused and resumed; _nextResetTween
	/// moves the icon back to rest when bouncing stops.
	/// </summary>
	private Tweener _nextBounceTween;
	private Tweener _nextResetTween;
	private RectTransform _nextButtonRect;

	private RectTransform _highlightRect;
	private Image _highlight;

	private Ticker _phaseTicker;

	private TextMeshProUGUI _turnLabel;
	private RectTransform _turnRect;
	private Tweener _turnTween;

	public override void Init() {
		_lightBlinkTime = 0.5f;

		_lights = new Image[3];

		_playerContainer = Get<RectTransform>(go, "player");
		_modeLabel = Get<TextMeshProUGUI>(go, "player/imgPanelFade/content/txtMode");
		_playerNameLabel = Get<TextMeshProUGUI>(go, "player/imgPanelBkg/txtName");
		_cardCountLabel = Get<TextMeshProUGUI>(go, "player/imgCards/txtCount");
		_lights[0] = Get<Image>(go, "player/imgPanelFade/content/imgLight0");
		_lights[1] = Get<Image>(go, "player/imgPanelFade/content/imgLight1");
		_lights[2] = Get<Image>(go, "player/imgPanelFade/content/imgLight2");

		_panelBackground = Get<Image>(go, "player/imgPanelBkg");
		_aiPanelBackground = Get<Image>(go, "player/headRing/aiPanel");
		_buttonRing = Get<Image>(go, "player/imgButtonRing");

		_troops = Get<Image>(go, "player/imgButtonRing/troops");
		_troopsLabel = Get<TextMeshProUGUI>(go, "player/imgButtonRing/troops/txtTroops");

		avatar = Get<AvatarRing>(go, "player/headRing");

		_nextButton = Get<Button>(go, "player/imgButtonRing/btnNext");
		_skipButton = Get<Button>(go, "player/imgButtonRing/btnSkip");
		_skipButton.onClick.AddListener(OnSkipClick);
		_nextButton.onClick.AddListener(OnNextClick);
		_nextButtonRect = Get<RectTransform>(_nextButton.gameObject, "button/icon");

		_highlightRect = Get<RectTransform>(go, "player/imgPanelFade/content/highlight");
		_highlight = _highlightRect.GetComponent<Image>();
		// Starts a fade-out whose completion fades back in and vice versa, so the highlight blinks
		// for as long as the object lives.
		BlinkLightOff();

		_phaseTicker = Get<Ticker>(go, "player/imgPanelFade");

		// The turn popup lives in a sibling "Turn Panel" under this object's parent, and its
		// label's parent rect is what gets tweened.
		_turnLabel = Get<TextMeshProUGUI>(go.transform.parent.gameObject, "Turn Panel/txtTurn");
		_turnRect = _turnLabel.transform.parent as RectTransform;
	}

	public override void OnOpenTray() {
		// An inactive panel ignores open requests, and the panel closes itself instead of opening
		// while the units tray is open.
		if (!go.activeSelf) {
			return;
		}
		if (UIManager.game.units.isOpen) {
			CloseTray();
			return;
		}

		base.OnOpenTray();

		UIManager.game.OnUpdateState();
		UpdateTurnPopup();
	}

	public override void OnCloseTray() {
		base.OnCloseTray();

		// Stops the turn popup slide so it does not keep moving after the tray has closed.
		if (_turnTween != null) {
			_turnTween.Kill();
		}
	}

	public void OnUpdateState() {
		if (!go.activeSelf) {
			return;
		}
		// While an announcement tray is showing the panel is left unchanged; the next
		// OnUpdateState call after it closes picks up the current state.
		if (UIManager.game.announcement.isTrayOpen) {
			return;
		}

		_phaseTicker.SetText(Data.copy.ui_game_modes[(int)GameManager.game.mode]);
		_playerNameLabel.text = GameManager.game.player.name;
		_playerNameLabel.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));

		// A non-negative avatarIdx picks a built-in avatar; otherwise the image is fetched from
		// avatarUrl and applied in the callback once the texture arrives.
		if (GameManager.game.player.avatarIdx > -1) {
			avatar.SetAvatar(GameManager.game.player);
		} else {
			Assets.GetAvatarTexture(GameManager.game.player.avatarUrl, (Texture2D tex) => {
				avatar.SetAvatarImage(tex);
			});
		}
		avatar.SetColor(GameManager.game.player.idxColor);

		_cardCountLabel.text = GameManager.game.player.cards.Count.ToString();
		_troops.sprite = PackManager.map.spriteTroop;

		Config.SetSpriteColor(_troops, GameManager.game.player.idxColor);
		Config.SetSpriteColor(_panelBackground, GameManager.game.player.idxColor);
		Config.SetSpriteColor(_aiPanelBackground, GameManager.game.player.idxColor);
		Config.SetSpriteColor(_buttonRing, GameManager.game.player.idxColor);
		Config.SetSpriteColor(_highlight, GameManager.game.player.idxColor);
		Config.SetSpriteColor(_troops, GameManager.game.player.idxColor);

		_aiPanelBackground.SetVisible(GameManager.game.player.isAi);
		// Mode 1 lights light 0; in mode 0 this passes -1, so no light matches and all three go
		// transparent.
		SetLights((int)GameManager.game.mode - 1);
		UpdateTray();
		UpdateTurnPopup();
	}

	private void UpdateTray() {
		bool pIsAI = GameManager.game.player.isAi;

		_troopsLabel.text = GameManager.game.player.Units.ToString();
		_troopsLabel.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));

		// Mode 0 has no phase light, so the highlight is hidden; otherwise it sits over the light
		// for the current mode.
		if (GameManager.game.mode == 0) {
			_highlightRect.Hide();
		} else {
			_highlightRect.Show();
			_highlightRect.anchoredPosition = _lights[(int)GameManager.game.mode - 1].rectTransform.anchoredPosition;
		}

		// The panel is 600 wide for the device player, or for an AI in a local single or local
		// group game, and 500 for anyone else.
		if (GameManager.game.player.isDevice || (pIsAI && (Config.setupGameType == Config.eGameSetupType.localSingle || Config.setupGameType == Config.eGameSetupType.localGroup ))) {
			_playerContainer.width(600);
		} else {
			_playerContainer.width(500);
		}

		if (GameManager.game.mode == 0) {
			if (pIsAI) {
				_nextButton.Hide();
				_troops.Hide();
			}

			_nextButton.Hide();
			_troops.Show();
			_buttonRing.enabled = true;
			_skipButton.Hide();

			if (GameManager.game.player.isDevice) {
				_buttonRing.Show();
			} else {
				_buttonRing.Hide();
			}
		} else {

			if (pIsAI) {
				_nextButton.Hide();
				_troops.Hide();
				_buttonRing.Show();

				if (Config.setupGameType == Config.eGameSetupType.localGroup || Config.setupGameType == Config.eGameSetupType.localSingle) {
					// True when the skip button was inactive before this update, so on tvOS focus
					// jumps to skip only when it first appears and not on every refresh.
					bool wasSkipVisible = !_skipButton.gameObject.activeInHierarchy;

					_buttonRing.enabled = true;
					_skipButton.Show();

					if (Platform.isTvOS && wasSkipVisible) {
						UIManager.game.hoverManager.SetFocus(_skipButton, true);
					}

				} else {
					// In non-local games an AI turn shows no skip button and disables the ring's
					// Image component while the ring object stays shown.
					_buttonRing.enabled = false;
					_skipButton.Hide();
				}

			} else {
				_skipButton.Hide();
				_buttonRing.enabled = true;

				// Once the device player has no units left to place, the troop count gives way to
				// the next button and the attack-phase tutorial is shown.
				if (GameManager.game.player.isDevice && GameManager.game.player.Units == 0) {
					if (GameManager.game.player.isDevice) {
						UIManager.game.tutorial.Show(Data.tutorial.tutorial_attackPhase);
					}

					_nextButton.Show();
					_troops.Hide();
					_buttonRing.Show();
				} else {
					_nextButton.Hide();
					if (GameManager.game.player.isDevice) {
						_troops.Show();
						_troopsLabel.text = GameManager.game.player.Units.ToString();
						_troopsLabel.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(GameManager.game.player.idxColor));
						_buttonRing.Show();
					} else {
						_buttonRing.Hide();
					}
				}

			}

			// Bouncing hints that the device player can move on: in deploy when no units remain
			// and fewer than 5 cards are held, in combat when no country on the map is
			// highlighted, never in fortify.
			if (GameManager.game.player.isDevice) {
				if (GameManager.game.mode == GameControl.eMode.deploy) {
					SetNextButtonBounce(GameManager.game.devicePlayer.Units == 0 && GameManager.game.devicePlayer.cards.Count < 5);
				} else if (GameManager.game.mode == GameControl.eMode.combat) {
					int countries = 0;
					foreach (Country country in PackManager.map.countries) {
						if (country.highlighted) countries++;
					}
					SetNextButtonBounce(countries == 0);

				} else if (GameManager.game.mode == GameControl.eMode.fortify) {
					SetNextButtonBounce(false);

				}
			}

		}

	}

	/// <summary>
	/// Turning on kills any running reset, then either builds the looping bounce (from x -10 to 15
	/// at y 3, shaped by the nextButton curve) or resumes the paused one; turning off pauses it and
	/// eases the icon to (3, 3) over 0.125 s.
	/// </summary>
	private void SetNextButtonBounce(bool on) {
		if (on) {
			if (_nextResetTween != null) {
				_nextResetTween.Kill();
			}
			if (_nextBounceTween == null) {
				_nextButtonRect.anchoredPosition = new Vector2(-10, 3);
				_nextBounceTween = _nextButtonRect.DOAnchorPos(new Vector2(15, 3), Data.ani.nextButton.duration, true).SetCurve(Data.ani.nextButton, "x", 0).SetLoops(-1);
			} else {
				_nextBounceTween.Play();
			}

		} else {
			if (_nextBounceTween != null) {
				_nextBounceTween.Pause();
			}
			_nextResetTween = _nextButtonRect.DOAnchorPos(Vector3.one * 3, 0.125f, true);

		}
	}

	/// <summary>
	/// Recolors all three lights to the player colour, makes only the light at idxMode opaque and
	/// every other light fully transparent.
	/// </summary>
	private void SetLights(int idxMode) {
		for (int i = 0; i < 3; i++) {
			Config.SetSpriteColor(_lights[i], GameManager.game.player.idxColor);
			if (idxMode == i) {
				// The highlight moves here only when this light was nearly transparent, meaning
				// the phase just changed to it; repeated refreshes in the same phase leave the
				// highlight where it is.
				if (_lights[i].color.a < 0.5f) {
					_lights[i].color = new Color(_lights[i].color.r, _lights[i].color.g, _lights[i].color.b, 1);
					_highlightRect.anchoredPosition = _lights[i].GetComponent<RectTransform>().anchoredPosition;
				}
			} else {
				_lights[i].color = new Color(_lights[i].color.r, _lights[i].color.g, _lights[i].color.b, 0);
			}
		}
	}

	/// <summary>
	/// Sets the popup text for whose turn it is, replaces any running slide, and moves the panel to
	/// (0, 150) in local group games or to (0, 0) otherwise.
	/// </summary>
	private void UpdateTurnPopup() {
		if (GameManager.game != null) {
			if (GameManager.game.player.isDevice) {
				_turnLabel.text = Data.copy.ui_game_yourTurn.copy;
			} else {
				_turnLabel.text = Data.copy.ui_game_opponentTurn.copy;
			}
		}

		if (_turnTween != null) {
			_turnTween.Kill();
		}
		if (Config.setupGameType == Config.eGameSetupType.localGroup) {
			_turnTween = _turnRect.DOAnchorPos(new Vector2(0f, 150f), Data.ani.trayClose.duration).SetCurve(Data.ani.trayOpen, "y", 0f );
		} else {
			_turnTween = _turnRect.DOAnchorPos(Vector2.zero, Data.ani.trayOpen.duration).SetCurve(Data.ani.trayOpen, "y", 0f);
		}
	}

	private void BlinkLightOff() {
		_highlight.DOFade(0, _lightBlinkTime).OnComplete(BlinkLightOn);
	}

	private void BlinkLightOn() {
		_highlight.DOFade(1, _lightBlinkTime).OnComplete(BlinkLightOff);
	}

	/// <summary>
	/// Counts highlighted countries the current player owns; with confirmEndPhase on, leaving
	/// combat or fortify while any are highlighted asks first, and otherwise the phase advances at
	/// once.
	/// </summary>
	private void OnNextClick() {

		int countrySelecteds = 0;
		foreach (Country rCountry in GameManager.game.player.countriesOwn) {
			if (rCountry.highlighted) countrySelecteds++;
		}

		if (Settings.confirmEndPhase && GameManager.game.mode == GameControl.eMode.combat && countrySelecteds > 0) {
			if (Platform.isTvOS) {
				// The tvOS popup passes an empty second line, so the hint about the settings
				// option is shown only on other platforms.
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnNextConfirm, Data.copy.popup_gameConfirmNextPhaseFromAttack, string.Empty );
			} else {
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnNextConfirm, Data.copy.popup_gameConfirmNextPhaseFromAttack, Data.copy.popup_nextPhaseSettings.copy );
			}
		} else if (Settings.confirmEndPhase && GameManager.game.mode == GameControl.eMode.fortify && countrySelecteds > 0) {
			if (Platform.isTvOS) {
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnNextConfirm, Data.copy.popup_gameConfirmNextPhaseFromFortify, string.Empty );
			} else {
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnNextConfirm, Data.copy.popup_gameConfirmNextPhaseFromFortify, Data.copy.popup_nextPhaseSettings.copy );
			}
		} else {
			OnNextConfirm(OverlayPopup.eResponse.confirm);
		}

	}

	/// <summary>
	/// Reached directly or from the popup; any response other than confirm is ignored.
	/// </summary>
	private void OnNextConfirm(OverlayPopup.eResponse response) {
		if (response != OverlayPopup.eResponse.confirm) {
			return;
		}

		// Only the device player can advance the phase, and not while the units tray is open.
		if (GameManager.game.player != GameManager.game.devicePlayer) {
			// Not Device Player currently
			return;
		}

		if (UIManager.game.units.isOpen) {
			return;
		}

		// Mode 0 cannot be skipped with this button; the player gets an error popup instead.
		if (GameManager.game.mode == 0) {
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameClaimSkip);
			return;
		}

		Data.audio.sfx_GameNextButton.Play();
		UIManager.game.input.Clear();

		// Advances the game first, then refreshes the UI so it shows the new phase.
		GameManager.game.Next(false);
		UIManager.game.OnUpdateState();
	}

	/// <summary>
	/// Skip only applies on an AI turn, where it switches the game to fast-forward.
	/// </summary>
	private void OnSkipClick() {
		if (GameManager.game.player.isAi) {
			GameManager.game.EnterFastForward();
			Data.audio.sfx_GameFastForward.Play();
		}
	}
}
