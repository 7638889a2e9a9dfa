/*
 * Runs the in-game bottom bar. Init finds the player, continent, cards and settings buttons and
 * the percentage tooltip button, then wires their clicks and hover scales. Enter resets alerts and
 * shows either the round counter or the leader-percentage readout, depending on game mode.
 * OnUpdateState refreshes the card count and the visible readout, pulsing it near the end of the
 * game. Two alerts share the bar: an emoji popup, whose tweens sit in one list so they can be
 * cancelled together, and a badge that counts distinct senders. Enter must run before
 * ShowEmojiAlert, because it creates the emoji tween list.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GameFooter : BaseModule
{
	private int _playerAlertCount;

	private HoverButton _playersButton;

	private HoverButton _continentsButton;

	private HoverButton _cardsButton;

	private HoverButton _settingsButton;

	private TextMeshProUGUI _cardsCountLabel;

	private Image _playerAlertImage;

	private TextMeshProUGUI _playerAlertText;

	/// <summary>
	/// Senders counted since the last reset, so each player adds at most one to the badge.
	/// </summary>
	private List<Player> _playerAlertsReceived;

	private Image _emojiAlertImage;

	private CanvasGroup _emojiAlertGroup;

	private Image _emojiIcon;

	/// <summary>
	/// Captured in Init so every emoji popup starts from the same spot, even after an earlier one
	/// drifted upward.
	/// </summary>
	private Vector2 _emojiAlertRestPosition;

	/// <summary>
	/// Every tween of the current emoji popup; it stays null until KillEmojiTweeners first runs.
	/// </summary>
	private List<Tweener> _emojiTweens;

	private Tweener _alertCounterTween;

	private RectTransform _roundContainer;

	private TextMeshProUGUI _roundLabel;

	private RectTransform _percentageButton;

	private TextMeshProUGUI _percentageLabel;

	private Tweener _containerTween;

	private Tweener _roundTween;

	private Tweener _percentageTween;

	public override void Init()
	{
		base.Init();
		_playerAlertCount = 0;
		_playersButton = Get<HoverButton>("btnPlayers");
		_playersButton.onClick.AddListener(new UnityAction(OnPlayersClick));
		_playersButton.hover.scaleHover = 1.25f;
		_playersButton.hover.scalePulse = 2.2f;
		_continentsButton = Get<HoverButton>("btnContinents");
		_continentsButton.hover.scaleHover = 1.25f;
		_continentsButton.hover.scalePulse = 2.2f;
		_cardsButton = Get<HoverButton>("btnCards");
		_cardsButton.onClick.AddListener(new UnityAction(OnCardsClick));
		_cardsButton.hover.scaleHover = 1.25f;
		_cardsButton.hover.scalePulse = 2.2f;
		_cardsCountLabel = Get<TextMeshProUGUI>(_cardsButton.gameObject, "imgCards/txt");
		_settingsButton = Get<HoverButton>("btnMore");
		_settingsButton.onClick.AddListener(new UnityAction(OnSettingsClick));
		_settingsButton.hover.scaleHover = 1.25f;
		_settingsButton.hover.scalePulse = 2.2f;
		_emojiAlertImage = Get<Image>("emojiAlert");
		_emojiAlertGroup = _emojiAlertImage.GetComponent<CanvasGroup>();
		_emojiIcon = Get<Image>(_emojiAlertImage.gameObject, "iconEmoji");
		// Read before any tween moves the popup.
		_emojiAlertRestPosition = _emojiAlertImage.rectTransform.anchoredPosition;
		_emojiAlertGroup.alpha = 0f;
		_emojiAlertGroup.gameObject.SetActive(false);
		_playerAlertImage = Get<Image>(_playersButton.gameObject, "playerAlert");
		_playerAlertImage.Hide();
		_playerAlertText = Get<TextMeshProUGUI>(_playerAlertImage.gameObject, "txtAlert");
		_roundContainer = Get<RectTransform>("Round");
		_roundLabel = Get<TextMeshProUGUI>(_roundContainer, "Value");
		_roundLabel.text = "-/-";
		_percentageButton = Get<RectTransform>("Percentage");
		HoverButton tooltipButton = Get<HoverButton>("Percentage/Tooltip");
		tooltipButton.onClick.AddListener(new UnityAction(OnPercentageClick));
		tooltipButton.hover.scaleHover = 1.25f;
		tooltipButton.hover.scalePulse = 2.2f;
		_percentageLabel = Get<TextMeshProUGUI>(_percentageButton, "Value");
		_percentageLabel.text = "0%";
	}

	public override void Enter()
	{
		base.Enter();
		// Navigation is a struct, so it is copied, edited and assigned back; changing only the
		// copy would have no effect.
		Navigation navigation = _settingsButton.navigation;
		navigation.selectOnUp = UIManager.overlay.btnHelp;
		_settingsButton.navigation = navigation;
		// At most one readout is visible, and other modes hide both.
		_roundContainer.SetVisible(GameManager.gameMode == GameManager.eGameMode.rapidRound);
		_percentageButton.SetVisible(GameManager.gameMode == GameManager.eGameMode.rapidPercentage);
		ResetPlayersAlert();
		KillEmojiTweeners();
	}

	public override void Exit()
	{
		base.Exit();
	}

	public void ShowFooter()
	{
		if (UIManager.game.isActive)
		{
			if (_containerTween != null)
			{
				// Stops the previous slide where it is, so the new slide starts from the current
				// position.
				_containerTween.Kill(false);
			}
			Show();
			_containerTween = DOTween.To(() => rectTransform.anchoredPosition, (Vector2 x) => rectTransform.anchoredPosition = x, Vector2.zero, Data.ani.gameButtonsIn.duration).SetCurve(Data.ani.gameButtonsIn, "y", 0f, false);
		}
	}

	public void HideFooter()
	{
		if (UIManager.game.isActive)
		{
			if (_containerTween != null)
			{
				_containerTween.Kill(false);
			}
			// Slides 250 units below rest without calling Hide, so the bar stays active offscreen.
			_containerTween = DOTween.To(() => rectTransform.anchoredPosition, (Vector2 x) => rectTransform.anchoredPosition = x, Vector2.up * -250f, Data.ani.gameButtonsOut.duration).SetCurve(Data.ani.gameButtonsOut, "y", 0f, false);
		}
	}

	public void OnUpdateState()
	{
		_cardsButton.SetVisible(GameManager.game.devicePlayer != null);
		if (GameManager.gameMode == GameManager.eGameMode.rapidRound)
		{
			UpdateRound();
		}
		else if (GameManager.gameMode == GameManager.eGameMode.rapidPercentage)
		{
			UpdatePercentage();
		}
		UpdateCardCount();
	}

	public void UpdateCardCount()
	{
		_cardsCountLabel.text = GameManager.game.devicePlayer.cards.Count.ToString();
	}

	public void ShowEmojiAlert(Player player, int emojiIndex)
	{
		// Emojis from ignored players show nothing.
		if (!UIManager.game.players.ignoredPlayers[player.idxPlayer])
		{
			// Completing the previous popup runs its OnComplete, which hides the same object, so
			// it is made active again next.
			KillEmojiTweeners();
			_emojiAlertGroup.gameObject.SetActive(value: true);
			Config.SetSpriteColor(_emojiAlertImage, player.idxColor);
			_emojiIcon.sprite = Assets.Get<Sprite>("game_smiley_icon_" + emojiIndex);
			_emojiAlertGroup.alpha = 1f;
			RectTransform bg = _emojiAlertImage.rectTransform;
			// Starting from zero scale lets the popup grow in.
			bg.localScale = new Vector3(0f, 0f, 1f);
			bg.anchoredPosition = _emojiAlertRestPosition;
			// X and Y are tweened separately so the curve can shape each through its own "scaleX"
			// and "scaleY" key.
			_emojiTweens.Add(bg.DOScaleX(1f, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleX", 0f, false));
			_emojiTweens.Add(bg.DOScaleY(1f, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleY", 0f, false));
			// After 2.5 s the popup fades and rises 50 units together, and the end of the rise
			// hides the background.
			_emojiTweens.Add(_emojiAlertGroup.DOFade(0f, Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "alpha", 0f, false).SetDelay(2.5f));
			_emojiTweens.Add(bg.DOAnchorPos(bg.anchoredPosition + new Vector2(0f, 50f), Data.ani.cast_popupAlert_out.duration, false).SetCurve(Data.ani.cast_popupAlert_out, "y", 0f, false).SetDelay(2.5f).OnComplete(delegate
			{
				bg.Hide();
			}));
		}
	}

	public void IncrementPlayerAlertCount(Player from)
	{
		// Alerts are ignored while the players tray is open or when the same sender already
		// counted.
		if (!UIManager.game.players.isTrayOpen && !_playerAlertsReceived.Contains(from))
		{
			_playerAlertsReceived.Add(from);
			_playerAlertImage.Show();
			Config.SetSpriteColor(_playerAlertImage, from.idxColor);
			if (_alertCounterTween != null)
			{
				_alertCounterTween.Kill(false);
			}
			// Each new sender restarts the bubble from zero scale.
			_playerAlertImage.rectTransform.localScale = new Vector3(0f, 0f, 1f);
			_alertCounterTween = _playerAlertImage.rectTransform.DOScale(1f, Data.ani.game_playerAlertBubble.duration).SetCurve(Data.ani.game_playerAlertBubble, "scale", 0f, false);
			// Counts distinct senders: alerts from A, B, then A again show 2.
			_playerAlertCount++;
			_playerAlertText.text = _playerAlertCount.ToString();
		}
	}

	private void UpdateRound()
	{
		// currentRound is zero-based: with currentRound 4 and roundLimit 5 the label reads "5/5",
		// which meets the final-round test below.
		_roundLabel.text = GameManager.currentRound + 1 + "/" + GameManager.roundLimit;
		if (GameManager.currentRound >= GameManager.roundLimit - 1)
		{
			_roundLabel.outlineColor = new Color32(151, 32, 42, byte.MaxValue);
			// The pulse is created once, so repeated updates never stack tweens.
			if (_roundTween == null)
			{
				_roundTween = _roundLabel.rectTransform.DOScale(new Vector3(0.9f, 0.9f, 1f), 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutQuad);
			}
			return;
		}
		_roundLabel.outlineColor = (Color32)Color.black;
		if (_roundTween != null)
		{
			// Cleared to null so a later final round can create the pulse again.
			_roundTween.Kill(true);
			_roundTween = null;
		}
	}

	private void UpdatePercentage()
	{
		int leaderPercentage = GetLeaderPercentage();
		// True when the device player owns as many countries as the leader, including ties.
		bool flag = GameManager.game.devicePlayer.countriesOwnPercentage == leaderPercentage;
		_percentageLabel.text = leaderPercentage + "%";
		// At 60% or more the outline turns green if the device player leads and red otherwise.
		if (leaderPercentage >= 60)
		{
			_percentageLabel.outlineColor = ((!flag) ? new Color32(151, 32, 42, byte.MaxValue) : new Color32(76, 112, 23, byte.MaxValue));
			if (_percentageTween == null)
			{
				_percentageTween = _percentageLabel.rectTransform.DOScale(new Vector3(0.9f, 0.9f, 1f), 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutQuad);
			}
			return;
		}
		_percentageLabel.outlineColor = (Color32)Color.black;
		if (_percentageTween != null)
		{
			_percentageTween.Kill(true);
			_percentageTween = null;
		}
	}

	/// <summary>
	/// Takes the largest country count of any player as a share of the map's countries, rounded up:
	/// 25 of 42 gives 59.52, which becomes 60.
	/// </summary>
	private int GetLeaderPercentage()
	{
		int result = 0;
		int num = PackManager.map.countries.Length;
		int num2 = 0;
		foreach (Player player in GameManager.players)
		{
			if (player.countriesOwn.Length >= num2)
			{
				num2 = player.countriesOwn.Length;
			}
		}
		result = Mathf.CeilToInt((float)num2 / (float)num * 100f);
		return result;
	}

	private void ResetPlayersAlert()
	{
		_playerAlertCount = 0;
		_playerAlertImage.Hide();
		// A new list replaces the old one rather than clearing it.
		_playerAlertsReceived = new List<Player>();
	}

	private void KillEmojiTweeners()
	{
		// On the first call there is nothing to kill, so the call only creates the list.
		if (_emojiTweens == null)
		{
			_emojiAlertGroup.alpha = 0f;
			_emojiTweens = new List<Tweener>();
			return;
		}
		foreach (Tweener emojiTween in _emojiTweens)
		{
			// Kill(true) completes each tween, so a pending OnComplete still runs.
			emojiTween?.Kill(true);
		}
		_emojiAlertGroup.alpha = 0f;
		_emojiTweens = new List<Tweener>();
	}

	private void OnPlayersClick()
	{
		// Opening the players tray clears the badge, and the badge stays empty while the tray is
		// open.
		ResetPlayersAlert();
		UIManager.game.OpenTray(BaseTray.eTray.gamePlayers);
	}

	private void OnCardsClick()
	{
		// A forced trade blocks the tray while the units panel is open, or when the player has
		// four or fewer cards; otherwise the tray opens for non-spectators.
		if (GameManager.game.cards.isForcedTradeCards && UIManager.game.units.isOpen)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, (DTranslation)Data.copy.popup_gameDeployForcedCardTradingErrorOnOpen);
		}
		else if (GameManager.game.cards.isForcedTradeCards && GameManager.game.devicePlayer.cards.Count <= 4)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, (DTranslation)Data.copy.popup_gameDeployForcedCardTradingErrorOnTrade);
		}
		else if (!GameManager.game.devicePlayer.isSpectator)
		{
			UIManager.game.OpenTray(BaseTray.eTray.gameCards);
		}
	}

	private void OnSettingsClick()
	{
		UIManager.game.OpenTray(BaseTray.eTray.gameSettings);
	}

	private void OnPercentageClick()
	{
		// The tooltip is anchored to the percentage label's right edge.
		UIManager.overlay.tooltip.Open((DTranslation)Data.tooltip.ui_game_LeaderHelp, _percentageLabel.rectTransform, 0f, OverlayTooltip.eEdge.right);
	}
}
