/*
 * Drives one player's slot in a row of game panels. It binds a Player to a prefab whose children
 * are found by path, and animates between an "active" layout (waist ring, phase lights, card fan)
 * and an "inactive" layout (shoulder ring, ownership percentage or unit count). Setup binds and
 * styles the slot. UpdatePlayerInfo is then called with whether this player is the current one; it
 * compares that with the previous state, pops one layout down and the other up, and refreshes the
 * stats. All animation uses DOTween tweens kept in four lists (active, inactive, popup, emoji),
 * and each Add is preceded by the matching Kill method, which cancels the old tweens and starts a
 * new list.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ----------------------------------------------
// Contains Ui elements for each player
// ----------------------------------------------
public class UiCGamePlayersUi {
	public GameObject go;
	public RectTransform rectTransform { get; private set; }

	/// <summary>
	/// Setup stores null for an empty slot, and UpdatePlayerInfo and UpdateDisplayedInfo return
	/// early in that case.
	/// </summary>
	public Player player { get; private set; }
	public int orderIndex { get; private set; }

	private Image bkgPanel;
	/// <summary>
	/// The two alternative layouts under the root; UpdatePlayerInfo normally keeps one visible and
	/// pops the other down.
	/// </summary>
	public GameObject active, inactive;

	private TextMeshProUGUI txtName;

	/// <summary>
	/// Starts at -1 so the first card update always differs from a real count (0 or more) and runs
	/// the change branch. UpdateActiveCards and UpdateInactiveCards both read and write it.
	/// </summary>
	private int prevCardCount = -1;

	// active objects
	Image bkgPanelTopActive;
	CmpAvatarRing avatarActive;
	TextMeshProUGUI txtcardsActive;
	Image emojiActive;
	Image robotPanelActive;
	RectTransform[] lightsOff;
	/// <summary>
	/// lightOn is moved onto one of the three lightsOff bars to mark the game mode, and its
	/// highlight child blinks.
	/// </summary>
	Image lightOn, lightOnHighlight;
	TextMeshProUGUI txtPhase;
	/// <summary>
	/// Seconds for each half of the blink, so one fade in plus one fade out takes 1 s.
	/// </summary>
	float lightBlinkTime = 0.5f;

	// inactive objects
	public CmpAvatarRing avatarInactive;
	TextMeshProUGUI txtCardsInactive;
	Image emojiInactive;
	Image robotPanelInactive;
	TextMeshProUGUI txtPercentage;
	TextMeshProUGUI txtUnits;
	Image iconSoldier;
	CmpTicker phaseTicker;

	// card background and cards
	RectTransform cardBGActive, cardBGInactive;
	RectTransform activePanel, activeRing;

	// cards for current player
	RectTransform[] imgCardsActive;
		
	// cards for inactive players
	RectTransform[] imgCardsInactive;

	/// <summary>
	/// isActive is the state from the latest UpdatePlayerInfo. prevActive holds the state from the
	/// previous one, so only a change triggers the pop animations.
	/// </summary>
	public bool isActive = false;
	bool prevActive = false;
	// fast forward
	float ffSpeed = 1;

	//active
	float inactiveAvatarPopDownDelay = 0.2f;
	/// <summary>
	/// Delays in seconds passed to PlayRandomAnimation when each layout's avatar pops up or down;
	/// the active pop-up waits longest, 0.45 s.
	/// </summary>
	float inactiveAvatarPopUpDelay = 0.2f;
	float activeAvatarPopUpDelay = 0.45f;
	float activeAvatarPopDownDelay = 0.2f;

	/// <summary>
	/// Static, so one value governs every slot. UpdateDisplayedInfo reads it to choose which of the
	/// two stats fades in.
	/// </summary>
	public static bool showInfoPercent = false;

	// rot
	float cardRotAngle = 30f;

	/// <summary>
	/// Captured in the constructor from the prefab layout. Pop-up tweens return to these from the
	/// off-screen y values used elsewhere (-275, -100, -300).
	/// </summary>
	Vector2 activePanelRestPos, activeRingRestPos;
	Vector2 inactiveAvatarRestPos, inactivePercentRestPos, inactiveUnitRestPos;
    public RectTransform inactiveCardTarget;

	/// <summary>
	/// Each layout has its own popup; ShowPopup picks the one that matches isActive.
	/// </summary>
	CanvasGroup cgActivePopup, cgInactivePopup;
	Vector2 activePopupRestPos, inactivePopupRestPos;
	TextMeshProUGUI txtActivePopup, txtInactivePopup;

	CanvasGroup cgActiveEmoji, cgInactiveEmoji;
	Vector2 activeEmojiRestPos, inactiveEmojiRestPos;
	int lastEmojiIndex = -1;

	/// <summary>
	/// Set by PlayerDefeated and cleared only by Setup. While it is true, UpdatePlayerInfo,
	/// ActivateActive and ActivateInactive do nothing.
	/// </summary>
	public bool isDefeated = false;

	/// <summary>
	/// Resolves every child by its path under the prefab, so renaming or moving a prefab object
	/// breaks the matching lookup here. Rest positions are read here before any tween has moved
	/// anything.
	/// </summary>
	public UiCGamePlayersUi(GameObject go)
	{
		this.go = go;
		rectTransform = go.GetComponent<RectTransform>();
		bkgPanel = Ui_BaseCore.Get<Image>(go, "bkgPanel");
		active = Ui_BaseCore.Get<Transform>(go, "active").gameObject;
		inactive = Ui_BaseCore.Get<Transform>(go, "inactive").gameObject;

		txtName = Ui_BaseCore.Get<TextMeshProUGUI>(go, "bkgPanel/txtName");

		// active ui
		bkgPanelTopActive = Ui_BaseCore.Get<Image>(active, "bkgBlack/bkgPanelTop");
		avatarActive = Ui_BaseCore.Get<CmpAvatarRing>(active, "waistRing");
		txtcardsActive = Ui_BaseCore.Get<TextMeshProUGUI>(active, "waistRing/bkgCards/imgCard0/txtCards");
		emojiActive = Ui_BaseCore.Get<Image>(active, "bkgEmoji/iconEmoji");
		robotPanelActive = Ui_BaseCore.Get<Image>(active, "waistRing/aiPanel");
		// Three bars, bar0 to bar2, which the mode light jumps between.
		lightsOff = new RectTransform[3];
		for (int i = 0; i < 3; i++)
			lightsOff[i] = Ui_BaseCore.Get<RectTransform>(active, "bkgBlack/panelContents/bar" + i);
		lightOn = Ui_BaseCore.Get<Image>(active, "bkgBlack/panelContents/light");
		lightOnHighlight = Ui_BaseCore.Get<Image>(active, "bkgBlack/panelContents/light/highlight");
		txtPhase = Ui_BaseCore.Get<TextMeshProUGUI>(active, "bkgBlack/panelContents/txtPhase");

		// inactive ui
		avatarInactive = Ui_BaseCore.Get<CmpAvatarRing>(inactive, "shouldersRing");
		// The count text sits inside imgCard0, so hiding the first card image also hides the
		// count.
		txtCardsInactive = Ui_BaseCore.Get<TextMeshProUGUI>(inactive, "shouldersRing/bkgCards/imgCard0/txtCards");
		emojiInactive = Ui_BaseCore.Get<Image>(inactive, "bkgEmoji/iconEmoji");
		robotPanelInactive = Ui_BaseCore.Get<Image>(inactive, "shouldersRing/aiPanel");
		txtPercentage = Ui_BaseCore.Get<TextMeshProUGUI>(inactive, "bkgInfo/percent/txtPercentage");
		txtUnits = Ui_BaseCore.Get<TextMeshProUGUI>(inactive, "bkgInfo/units/txtUnits");
		iconSoldier = Ui_BaseCore.Get<Image>(inactive, "bkgInfo/units/iconSoldier");

		cardBGActive = Ui_BaseCore.Get<RectTransform>(active, "waistRing/bkgCards");
		cardBGInactive = Ui_BaseCore.Get<RectTransform>(inactive, "shouldersRing/bkgCards");
		activePanel = Ui_BaseCore.Get<RectTransform>(active, "bkgBlack");
		activeRing = Ui_BaseCore.Get<RectTransform>(active, "waistRing");
		phaseTicker = Ui_BaseCore.Get<CmpTicker>(active, "bkgBlack");

		// Five card slots, imgCard0 to imgCard4. With more than five cards all five slots show,
		// and only the text gives the exact number.
		imgCardsActive = new RectTransform[5];
		for (int i = 0; i < 5; i++)
			imgCardsActive[i] = Ui_BaseCore.Get<RectTransform>(active, "waistRing/bkgCards/imgCard" + i);

		imgCardsInactive = new RectTransform[5];
		for (int i = 0; i < 5; i++)
			imgCardsInactive[i] = Ui_BaseCore.Get<RectTransform>(inactive, "shouldersRing/bkgCards/imgCard" + i);

		activeRingRestPos = activeRing.anchoredPosition;
		activePanelRestPos = activePanel.anchoredPosition;
		inactiveAvatarRestPos = avatarInactive.GetComponent<RectTransform>().anchoredPosition;
		inactiveUnitRestPos = Ui_BaseCore.Get<RectTransform>(inactive, "bkgInfo/units").anchoredPosition;
		inactivePercentRestPos = Ui_BaseCore.Get<RectTransform>(inactive, "bkgInfo/percent").anchoredPosition;

        inactiveCardTarget = Ui_BaseCore.Get<RectTransform>(inactive, "cardTarget");
    
		cgActivePopup = Ui_BaseCore.Get<CanvasGroup>(active, "bkgPopup");
		cgInactivePopup = Ui_BaseCore.Get<CanvasGroup>(inactive, "bkgPopup");
		activePopupRestPos = cgActivePopup.GetComponent<RectTransform>().anchoredPosition;
		inactivePopupRestPos = cgInactivePopup.GetComponent<RectTransform>().anchoredPosition;
		txtActivePopup = Ui_BaseCore.Get<TextMeshProUGUI>(active, "bkgPopup/txtPopup");
		txtInactivePopup = Ui_BaseCore.Get<TextMeshProUGUI>(inactive, "bkgPopup/txtPopup");
		// Both popups start hidden. ShowPopup enables the one it uses, and its last tween disables
		// it again.
		cgActivePopup.gameObject.SetActive(false);
		cgInactivePopup.gameObject.SetActive(false);

		cgActiveEmoji = Ui_BaseCore.Get<CanvasGroup>(active, "bkgEmoji");
		cgInactiveEmoji = Ui_BaseCore.Get<CanvasGroup>(inactive, "bkgEmoji");
		activeEmojiRestPos = cgActiveEmoji.GetComponent<RectTransform>().anchoredPosition;
		inactiveEmojiRestPos = cgInactiveEmoji.GetComponent<RectTransform>().anchoredPosition;
	}

	/// <summary>
	/// Binds a player to this slot and restyles it; a null player hides the slot and stops here.
	/// Sprites are looked up by name with the color index appended, e.g. idxColor 2 gives
	/// "game_panel_bkg_2".
	/// </summary>
	public void Setup(int index, Player player, bool activePlayer)
	{
		this.player = player;
		this.orderIndex = index;
		this.isDefeated = false;
        // Clears the flag that makes UpdatePlayerInfo skip UpdateInactiveCards.
        this.cardBonusIncoming = false;

		go.SetActive(player != null);

		if (!go.activeSelf)
			return;

        txtName.text = player.name;
		txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
		bkgPanel.sprite = Assets.Get<Sprite>("game_panel_bkg_" + player.idxColor);
		bkgPanelTopActive.sprite = Assets.Get<Sprite>("game_panel_top_" + player.idxColor);
		robotPanelActive.gameObject.SetActive(player.isAi);
		robotPanelInactive.gameObject.SetActive(player.isAi);

		if (player.isAi)
		{
			robotPanelActive.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
			robotPanelInactive.sprite = Assets.Get<Sprite>("game_circle_smal_" + player.idxColor);
		}
		
		lightOn.sprite = Assets.Get<Sprite>("game_status_light_" + player.idxColor);
		lightOnHighlight.sprite = lightOn.sprite;
		// Starts a self-repeating fade chain on the highlight; each call to Setup starts another
		// chain on the same image.
		BlinkLightOn();
		
		Color c = player.color;
		txtPercentage.color = c;
		txtUnits.color = c;
		iconSoldier.color = c;

		SetupAvatar(index);

        emojiActive.transform.parent.gameObject.SetActive(false);
        emojiInactive.transform.parent.gameObject.SetActive(false);

		cgActivePopup.alpha = 0;
		cgInactivePopup.alpha = 0;

		// Sets prevActive to the opposite of activePlayer, so the following UpdatePlayerInfo sees
		// a change and runs the pop-up branch for the right layout.
		if (activePlayer)
			prevActive = false;
		else
			prevActive = true;

		UpdateDisplayedInfo();
		// setup=true lets a tutorial game pick the layout by human or AI instead of by turn.
		UpdatePlayerInfo(activePlayer, true);
	}

	/// <summary>
	/// Uses a built-in avatar when avatarIdx is 0 or more. Otherwise it loads a texture from
	/// avatarUrl and applies it to both rings in the callback. Ring colors are set right away,
	/// before that callback arrives.
	/// </summary>
	public void SetupAvatar(int index)
	{
		if (player.avatarIdx > -1)
		{
			avatarActive.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, index + 1);
			avatarInactive.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, index + 1);
		}
		else
		{
			Assets.GetAvatarTexture(player.avatarUrl, (tex) =>
			{
				avatarActive.SetAvatarImage(tex);
				avatarInactive.SetAvatarImage(tex);
			});
		}
		avatarActive.SetColor(player.idxColor);
		avatarInactive.SetColor(player.idxColor);
	}

	/// <summary>
	/// Checks run in a fixed order, and each can return early: defeated, empty slot, tutorial
	/// setup, get-ready screen, then the start or end of fast-forward. After that it switches
	/// layouts on a change and refreshes the stats of the visible layout.
	/// </summary>
	public void UpdatePlayerInfo(bool activePlayer, bool setup = false)
	{
		// doesn't update players that have been defeated
		if (this.isDefeated)
		{
			Debug.Log(player.name + " is defeated!");
			return;
		}

		if (player == null)
			return;

		// On the setup call of a tutorial game, the human gets the active layout and AI players
		// the inactive one. isActive and prevActive are left unchanged.
		if (Settings.isTutorialGame && setup)
		{
			if (!player.isAi)
			{
				ActivateActive();
				inactive.SetActive(false);
			}
			else
			{
				ActivateInactive();
				active.SetActive(false);
			}
			return;
		}

		isActive = activePlayer;

		// Comparing this with the game screen's previous flag detects the update on which
		// fast-forward starts or stops.
		bool ff = GameManager.game.isFastForward;

		// The whole slot hides while the get-ready screen shows. isActive is already updated but
		// prevActive is not, so the next call still sees the change.
		if (UiChromecast.game.isShowingGetReady)
		{
			Hide();
			return;
		}

		go.SetActive(true);
			
		// When fast-forward starts, non-current players are hidden at once, since
		// DeactivateInactive only hides while the flag is set. The method returns without storing
		// prevActive.
		if (ff && !UiChromecast.game.prevFastFoward)
		{
			if (!isActive)
			{
				DeactivateInactive();
			}
			return;
		}
		else if (!ff && UiChromecast.game.prevFastFoward)
		{
			// When fast-forward ends, non-current players pop back in; the current player is
			// handled by the toggle below.
			if (!isActive)
				ActivateInactive();
		}

		// toggle between players
		if (isActive && !prevActive)
		{
			// Becoming the current player drops the inactive layout and pops in the active one,
			// but only if the player still owns at least one country.
			DeactivateInactive();
			if (player.countriesOwn.Length > 0)
				ActivateActive();
		}
		else if (!isActive && prevActive)
		{
			// Losing the turn does the reverse, with the same country check.
			DeactivateActive();
			if (player.countriesOwn.Length > 0)
				ActivateInactive();
		}

		// set start null condition
		if (!active.gameObject.activeSelf && !inactive.gameObject.activeSelf)
		{
			// Neither layout is visible here: the first run, or after Hide or a fast-forward hide.
			// ActivateInactive still shows nothing for a player with no countries.
			if (activePlayer)
				ActivateActive();
			else
				ActivateInactive();
		}


		if (isActive)
		{
			// The mode index picks both the ticker text and the lit bar. Mode 0 or 1 lights bar0,
			// mode 2 lights bar1, and mode 3 lights bar2. Mathf.Max keeps mode 0 from indexing -1,
			// and a mode above 3 would run past the three bars.
			phaseTicker.SetText(Data.copy.ui_game_modes[(int)GameManager.game.mode]);
			lightOn.rectTransform.anchoredPosition = lightsOff[Mathf.Max((int)GameManager.game.mode - 1, 0)].anchoredPosition;
			
			UpdateActiveCards();
		}
		else
		{
			float ownershipPercent = UiManager.game.players.GetPlayerCountriesOwnershipPercent(player);
			// The ownership fraction becomes a rounded whole percent, e.g. 0.456 → 45.6 → 46 →
			// "46<sup>%", with the sign as TextMeshPro superscript.
			txtPercentage.text = Mathf.RoundToInt(ownershipPercent * 100f).ToString() + "<sup>%";
			txtUnits.text = UiManager.game.players.GetPlayerTotalUnits(player).ToString();
            
            // While cardBonusIncoming is set, the inactive card count stays as it is.
            if (!cardBonusIncoming) { 
                UpdateInactiveCards();
            }
		}

		// Only reached at the end of the method; every early return above leaves prevActive at its
		// old value.
		prevActive = isActive;
		prevFastForward = ff;
	}
    
	/// <summary>
	/// Applies the same darkening to both rings, so the avatar matches whichever layout is showing.
	/// </summary>
	public void DarkenAvatar(bool value)
	{
		avatarActive.Animation().DarkenAvatar(value, Data.ani.trayOpen, "fade", 0);
		avatarInactive.Animation().DarkenAvatar(value, Data.ani.trayOpen, "fade", 0);
	}

	public void ClearAvatar()
	{
		avatarActive.UnloadAvatar();
		avatarInactive.UnloadAvatar();
	}
	bool prevFastForward = false;

	/// <summary>
	/// Hides the layout for the current role. If fast-forward is already set this is an immediate
	/// SetActive(false); otherwise the normal pop-down runs.
	/// </summary>
	public void OnFastForward()
	{
		if (isActive)
			DeactivateActive();
		else
			DeactivateInactive();
	}

	/// <summary>
	/// When the count differs from prevCardCount, all five slots get a scale tween to 2 on the
	/// card-get curve, including slots about to be hidden. Then the first Count slots are shown,
	/// e.g. 3 cards shows imgCard0 to imgCard2 and hides 3 and 4.
	/// </summary>
	public void UpdateActiveCards()
	{
		if (player.cards.Count != prevCardCount)
		{
			foreach (RectTransform c in imgCardsActive)
			{
				c.DOScale(2, Data.ani.castActiveCardGet.duration / 2f)
				.SetCurve(Data.ani.castActiveCardGet, "scale");
			}
		}
		for (int i = 0; i < 5; i++)
		{
			if (i < player.cards.Count)
				imgCardsActive[i].gameObject.SetActive(true);
			else
				imgCardsActive[i].gameObject.SetActive(false);
		}
		
		// With zero cards the text is empty, and the loop has already hidden imgCard0, which holds
		// the text.
		if (player.cards.Count <= 0)
		{
			txtcardsActive.text = string.Empty;
		}
		else
			txtcardsActive.text = player.cards.Count + "";

		// Because this counter is shared with UpdateInactiveCards, a change already recorded by
		// one layout is not animated again by the other.
		prevCardCount = player.cards.Count;
	}
    
    /// <summary>
    /// Public switch read by UpdatePlayerInfo; Setup resets it to false.
    /// </summary>
    public bool cardBonusIncoming = false; 

    /// <summary>
    /// Unlike the active version, slot visibility is only refreshed when the count changed since
    /// the last card update of either layout.
    /// </summary>
    public void UpdateInactiveCards()
	{
		if (player.cards.Count != prevCardCount)
		{
			for (int i = 0; i < 5; i++)
			{
				if (i < player.cards.Count)
					imgCardsInactive[i].gameObject.SetActive(true);
				else
					imgCardsInactive[i].gameObject.SetActive(false);
			}

			foreach (RectTransform c in imgCardsInactive)
			{
				c.DOScale(2, Data.ani.castActiveCardGet.duration / 2f)
				.SetCurve(Data.ani.castActiveCardGet, "scale");
			}
		}

		if (player.cards.Count <= 0)
		{
			txtCardsInactive.text = string.Empty;
		}
		else
			txtCardsInactive.text = player.cards.Count + "";

		prevCardCount = player.cards.Count;
	}

	/// <summary>
	/// The panel starts at y -275 and the ring at y -100, both at zero scale, and tween back to
	/// rest size and position. The card background turns from 30° to 0° while it grows. Nothing
	/// pops in during fast-forward or after defeat, though popups and emojis are still cleared
	/// first.
	/// </summary>
	void ActivateActive()
	{
		KillPopupTweeners();
		KillEmojiTweeners();

		bool ff = GameManager.game.isFastForward;

		if (ff)
			return;

		if (isDefeated)
			return;

		// KillActiveTweens also creates the list on first use, so it must run before any Add
		// below.
		KillActiveTweens();

		active.SetActive(true);

		activePanel.anchoredPosition = new Vector2(activePanel.anchoredPosition.x, -275f);
		activePanel.localScale = new Vector3(0, 0, 1);

		activeRing.anchoredPosition = new Vector3(activeRing.anchoredPosition.x, -100f);
		activeRing.localScale = new Vector3(0, 0, 1);

		activeTweens.Add(activePanel
			.DOAnchorPos(activePanelRestPos, Data.ani._castActivePanelPopUp.duration)
			.SetCurve(Data.ani._castActivePanelPopUp, "y"));
		activeTweens.Add(activePanel.DOScaleX(1, Data.ani._castActivePanelPopUp.duration)
			.SetCurve(Data.ani._castActivePanelPopUp, "scaleX"));
		activeTweens.Add(activePanel.DOScaleY(1, Data.ani._castActivePanelPopUp.duration)
			.SetCurve(Data.ani._castActivePanelPopUp, "scaleY"));

		activeTweens.Add(activeRing
			.DOAnchorPos(activeRingRestPos, Data.ani._castActiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castActiveAvatarPopUp, "y"));
		activeTweens.Add(activeRing.DOScaleX(1, Data.ani._castActiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castActiveAvatarPopUp, "scaleX"));
		activeTweens.Add(activeRing.DOScaleY(1, Data.ani._castActiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castActiveAvatarPopUp, "scaleY"));

		cardBGActive.localEulerAngles = new Vector3(0, 0, cardRotAngle);
		cardBGActive.localScale = Vector3.zero;

		activeTweens.Add(cardBGActive.DOLocalRotate(Vector3.zero, Data.ani.castActiveCardPopUp.duration, RotateMode.FastBeyond360)
			.SetCurve(Data.ani.castActiveCardPopUp, "rot"));
		activeTweens.Add(cardBGActive.DOScale(1f, Data.ani.castActiveCardPopUp.duration)
			.SetCurve(Data.ani.castActiveCardPopUp, "scale"));

		avatarActive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, activeAvatarPopUpDelay, true);
	}

	/// <summary>
	/// Tweens for each layout's pop animation. The Kill methods create these lists on first use and
	/// replace them on every later call.
	/// </summary>
	List<Tweener> inactiveTweens;
	List<Tweener> activeTweens;

	/// <summary>
	/// The panel drops to y -275 and the ring to y -100 while both shrink to zero, and the card
	/// background turns to 30° and shrinks. A delayed call then restores rest positions and scale
	/// and hides the layout. In fast-forward the layout is hidden at once with no tweens.
	/// </summary>
	void DeactivateActive()
	{
		KillPopupTweeners();
		KillEmojiTweeners();

		bool ff = GameManager.game.isFastForward;

		if (ff)
		{
			active.SetActive(false);
			return;
		}

		KillActiveTweens();

		// Captured before the tweens move them, so the delayed call can put the panel and ring
		// back where they started.
		Vector2 bkgOldPos = activePanel.anchoredPosition;

		activeTweens.Add(activePanel
			.DOAnchorPos(new Vector2(activePanel.anchoredPosition.x, -275f), Data.ani.castActivePanelPopDown.duration * (ff ? ffSpeed : 1) )
			.SetCurve(Data.ani.castActivePanelPopDown, "y"));
		activeTweens.Add(activePanel.
			DOScaleX(0f, Data.ani.castActivePanelPopDown.duration * (ff ? 1 : ffSpeed) )
			.SetCurve(Data.ani.castActivePanelPopDown, "scaleX"));
		activeTweens.Add(activePanel
			.DOScaleY(0f, Data.ani.castActivePanelPopDown.duration * (ff ? 1 : ffSpeed) )
			.SetCurve(Data.ani.castActivePanelPopDown, "scaleX"));

			
		Vector2 ringMaskOldPos = activeRing.anchoredPosition;
		activeTweens.Add(activeRing
			.DOAnchorPos(new Vector2(activeRing.anchoredPosition.x, -100f), Data.ani.castActiveAvatarPopDown.duration * (ff ? ffSpeed : 1) )
			.SetCurve(Data.ani.castActiveAvatarPopDown, "y"));
		activeTweens.Add(activeRing.
			DOScaleX(0f, Data.ani.castActiveAvatarPopDown.duration * (ff ? ffSpeed : 1))
			.SetCurve(Data.ani.castActiveAvatarPopDown, "scaleX"));
		activeTweens.Add(activeRing
			.DOScaleY(0f, Data.ani.castActiveAvatarPopDown.duration * (ff ? ffSpeed : 1) )
			.SetCurve(Data.ani.castActiveAvatarPopDown, "scaleY"));

		cardBGActive.localEulerAngles = Vector3.zero;
		cardBGActive.localScale = Vector3.one;

		activeTweens.Add(cardBGActive.DOLocalRotate(new Vector3(0, 0, cardRotAngle), Data.ani.castActiveCardPopDown.duration, RotateMode.Fast)
			.SetCurve(Data.ani.castActiveCardPopDown, "rot"));
		activeTweens.Add(cardBGActive.DOScale(0, Data.ani.castActiveCardPopDown.duration)
			.SetCurve(Data.ani.castActiveCardPopDown, "scale"));
		
		avatarActive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, activeAvatarPopDownDelay, true);

		// Waits for the larger of two delay-plus-duration sums before the reset. The call is not
		// stored in activeTweens, so KillActiveTweens leaves it running.
		DOVirtual.DelayedCall(Mathf.Max(Data.ani.castActiveCardPopDown.delay + Data.ani.castActiveAvatarPopDown.duration
				, Data.ani.castActivePanelPopDown.delay + Data.ani.castActivePanelPopDown.duration), () =>
		{
			activePanel.anchoredPosition = bkgOldPos;
			activeRing.anchoredPosition = ringMaskOldPos;

			activePanel.localScale = Vector3.one;
			activeRing.localScale = Vector3.one;

			active.SetActive(false);
		});

	}
	/// <summary>
	/// The ring rises from y -300 at zero scale to its rest position and full size, the info
	/// background grows from zero, and the card background turns in from 30° while growing. It
	/// shows nothing for a player with no countries, during fast-forward, or after defeat.
	/// </summary>
	void ActivateInactive()
	{
		KillPopupTweeners();
		KillEmojiTweeners();

		if (player.countriesOwn.Length == 0)
			return;
		

		if (GameManager.game.isFastForward)
			return;

		if (isDefeated)
			return;

		KillInactiveTweens();
		
		inactive.SetActive(true);

		RectTransform inactiveInfoBkg = Ui_BaseCore.Get<RectTransform>(inactive, "bkgInfo");

		RectTransform inactiveAvatarRing = avatarInactive.GetComponent<RectTransform>();
		// Resetting to rest first makes bkgPanelOldPos the rest position even if an earlier tween
		// was stopped midway.
		inactiveAvatarRing.anchoredPosition = inactiveAvatarRestPos;
		inactiveAvatarRing.localScale = new Vector3(0, 0, 1);
		
		Vector2 bkgPanelOldPos = inactiveAvatarRing.anchoredPosition;
		inactiveAvatarRing.anchoredPosition = new Vector2(bkgPanelOldPos.x, -300f);

		inactiveInfoBkg.localScale = new Vector3(0, 0, 1);

		inactiveTweens.Add(inactiveAvatarRing
			.DOAnchorPos(bkgPanelOldPos, Data.ani._castInactiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castInactiveAvatarPopUp, "y"));
		inactiveTweens.Add(inactiveAvatarRing.DOScaleX(1, Data.ani._castInactiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castInactiveAvatarPopUp, "scaleX"));
		inactiveTweens.Add(inactiveAvatarRing.DOScaleY(1, Data.ani._castInactiveAvatarPopUp.duration)
			.SetCurve(Data.ani._castInactiveAvatarPopUp, "scaleY"));

		inactiveTweens.Add(inactiveInfoBkg.DOScaleX(1, Data.ani._castInactivePanelPopUp.duration)
			.SetCurve(Data.ani._castInactivePanelPopUp, "scaleX"));
		inactiveTweens.Add(inactiveInfoBkg.DOScaleY(1, Data.ani._castInactivePanelPopUp.duration)
			.SetCurve(Data.ani._castInactivePanelPopUp, "scaleY"));


		cardBGInactive.localEulerAngles = new Vector3(0, 0, cardRotAngle);
		cardBGInactive.localScale = Vector3.zero;

		inactiveTweens.Add(cardBGInactive.DOLocalRotate(Vector3.zero, Data.ani.castInactiveCardPopUp.duration, RotateMode.FastBeyond360)
			.SetCurve(Data.ani.castInactiveCardPopUp, "rot"));
		inactiveTweens.Add(cardBGInactive.DOScale(1f, Data.ani.castInactiveCardPopUp.duration)
			.SetCurve(Data.ani.castInactiveCardPopUp, "scale"));

		// Restarts the percent/unit cross-fade each time this layout pops in.
		UpdateDisplayedInfo();

		avatarInactive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, inactiveAvatarPopUpDelay, true);
	}

	/// <summary>
	/// The info background shrinks in X only, the card background turns to 30° and shrinks, and the
	/// ring drops from rest to y -300 while shrinking. A delayed call then restores the ring and
	/// info background and hides the layout. During fast-forward the layout is hidden at once.
	/// </summary>
	void DeactivateInactive()
	{
		KillPopupTweeners();
		KillEmojiTweeners();

		if (GameManager.game.isFastForward)
		{
			inactive.SetActive(false);
			return;
		}

		KillInactiveTweens();

		RectTransform inactiveInfoBkg = Ui_BaseCore.Get<RectTransform>(inactive, "bkgInfo");
		inactiveInfoBkg.localScale = Vector3.one;
		inactiveTweens.Add(inactiveInfoBkg.DOScaleX(0f, Data.ani.castInactivePanelPopDown.duration)
			.SetCurve(Data.ani.castInactivePanelPopDown, "scale"));

		RectTransform inactiveAvatarRing = avatarInactive.GetComponent<RectTransform>();
		// Starting from the rest position means a ring caught mid pop-up jumps to rest before it
		// drops.
		inactiveAvatarRing.anchoredPosition = inactiveAvatarRestPos;
		inactiveAvatarRing.localScale = Vector3.one;
		Vector2 oldPos = inactiveAvatarRing.anchoredPosition;
		Vector2 newPos = new Vector2(oldPos.x, -300f);

		cardBGInactive.localEulerAngles = Vector3.zero;
		cardBGInactive.localScale = Vector3.one;

		inactiveTweens.Add(cardBGInactive.DOLocalRotate(new Vector3(0,0, cardRotAngle), Data.ani.castInactiveCardPopDown.duration, RotateMode.FastBeyond360)
			.SetCurve(Data.ani.castInactiveCardPopDown, "rot"));
		inactiveTweens.Add(cardBGInactive.DOScale(Vector3.zero, Data.ani.castInactiveCardPopDown.duration)
			.SetCurve(Data.ani.castInactiveCardPopDown, "scale"));

		avatarInactive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, inactiveAvatarPopDownDelay, true);

		inactiveTweens.Add(inactiveAvatarRing.DOScaleX(0, Data.ani.castInactiveAvatarPopDown.duration)
			.SetCurve(Data.ani.castInactiveAvatarPopDown, "scaleX"));
		inactiveTweens.Add(inactiveAvatarRing.DOScaleY(0, Data.ani.castInactiveAvatarPopDown.duration)
			.SetCurve(Data.ani.castInactiveAvatarPopDown, "scaleY"));
		inactiveTweens.Add(inactiveAvatarRing
			.DOAnchorPos(newPos, Data.ani.castInactiveAvatarPopDown.duration)
			.SetCurve(Data.ani.castInactiveAvatarPopDown, "y"));

		// As in DeactivateActive, the delay is the later of two delay-plus-duration sums, and the
		// call is not tracked in inactiveTweens.
		DOVirtual.DelayedCall(Mathf.Max(Data.ani.castInactiveAvatarPopDown.delay + Data.ani.castInactiveAvatarPopDown.duration
										, Data.ani.castInactivePanelPopDown.delay + Data.ani.castInactivePanelPopDown.duration), () =>	
		{
			inactiveAvatarRing.anchoredPosition = oldPos;
			inactiveAvatarRing.localScale = Vector3.one;
			inactiveInfoBkg.localScale = Vector3.one;

			inactive.SetActive(false);
		});
	}

	/// <summary>
	/// Kill without completion stops each tracked tween where it stands, and a new list replaces
	/// the old one. The first call only creates the list.
	/// </summary>
	void KillActiveTweens()
	{
		if (activeTweens == null)
		{
			activeTweens = new List<Tweener>();
		}
		else
		{
			foreach (var t in activeTweens)
			{
				if (t != null)
					t.Kill();
			}

			activeTweens = new List<Tweener>();
		}
	}

	/// <summary>
	/// Same pattern, for the inactive layout's tweens.
	/// </summary>
	void KillInactiveTweens()
	{
		if (inactiveTweens == null)
		{
			inactiveTweens = new List<Tweener>();
		}
		else
		{
			foreach (var t in inactiveTweens)
			{
				if (t != null)
					t.Kill();
			}

			inactiveTweens = new List<Tweener>();
		}
	}
	

	/// <summary>
	/// The tween that moves this slot along the row; each new move replaces it.
	/// </summary>
	Tweener twnInactivePanel;

	/// <summary>
	/// Moves the slot to its place in the row, x = 150 + 190 × index at y 0, e.g. index 2 → x 530.
	/// The last index first dips to (175, -400), jumps along the bottom to x 175 + 190 × index,
	/// then rises into place. Other indexes slide sideways. Fast-forward uses 0.1 s for each
	/// vertical leg or 0.2 s for the slide.
	/// </summary>
	public void AnimatePanelPosition(int index)
	{
		// Kill(true) completes the previous move, jumping it to its end and running its
		// OnComplete, before the new one starts.
		if (twnInactivePanel != null)
			twnInactivePanel.Kill(true);

        // Read once, so the second leg in OnComplete uses the value from when the move began.
        bool fastForward = false; 
        if (GameManager.game.isFastForward)
            fastForward = true; 
        
		// at end
		if (index == UiChromecast.game.uiPlayers.Count - 1)
		{
            var duration1 = Data.ani.castPanelShiftVertical.duration;
            if (fastForward)
                duration1 = 0.1f; 
            
			twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(175, -400), duration1, true)
				.SetCurve(Data.ani.castPanelShiftVerticalDown, "y")
				.OnComplete(() =>
				{
					rectTransform.anchoredPosition = new Vector2(175f + 190f * index, -400);

                    var duration2 = Data.ani.castPanelShiftVerticalUp.duration;
                    if (fastForward)
                        duration2 = 0.1f;

					twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150f + 190f * index, 0), duration2, true)
						.SetCurve(Data.ani.castPanelShiftVerticalUp, "y");
					});
		}
		else
		{
			var duration = Data.ani.castPanelShiftHorizontal.duration;
			if (fastForward)
				duration = 0.2f;
			
			twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150f + 190f * index, 0), duration, true)
			.SetCurve(Data.ani.castPanelShiftHorizontal, "x");
		}
	}

	/// <summary>
	/// A straight sideways slide to x = 150 + 190 × index, with the same 0.2 s fast-forward
	/// duration and no dip for the last slot.
	/// </summary>
	public void AnimatePanelPositionDefeatedPlayer(int index)
	{
		if (twnInactivePanel != null)
			twnInactivePanel.Kill(true);

		var duration = Data.ani.castPanelShiftHorizontal.duration;

		if (GameManager.game.isFastForward)
			duration = 0.2f;

		twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150f + 190f * index, 0), duration, true)
		.SetCurve(Data.ani.castPanelShiftHorizontal, "x");
	}

	/// <summary>
	/// Clears all four tween groups and shows the slot with both layouts at once, with no pop-in
	/// animation.
	/// </summary>
	public void Show()
	{
		KillPopupTweeners();
		KillEmojiTweeners();

		KillActiveTweens();
		KillInactiveTweens();
		go.SetActive(true);
		active.SetActive(true);
		inactive.SetActive(true);
	}

	/// <summary>
	/// Popup and emoji tweens are completed, so their end callbacks run, while layout tweens are
	/// only stopped. The delayed resets queued by the Deactivate methods keep running.
	/// </summary>
	public void Hide()
	{
		KillActiveTweens();
		KillInactiveTweens();

		KillPopupTweeners();
		KillEmojiTweeners();

		go.SetActive(false);
		active.SetActive(false);
		inactive.SetActive(false);
	}

	/// <summary>
	/// Plays on the ring of whichever layout belongs to the current role.
	/// </summary>
	public void SetPlayerAnimation(DAvatar.AvatarAnimationType type)
	{
		if (isActive)
			avatarActive.Animation().PlayRandomAnimation(type);
		else
			avatarInactive.Animation().PlayRandomAnimation(type);
	}

	/// <summary>
	/// Compares by reference, so only the slot bound to that exact Player object reacts.
	/// </summary>
	public void SetPlayerAnimationIfMatch(Player player, DAvatar.AvatarAnimationType type)
	{
		if (this.player != player)
			return;

		SetPlayerAnimation(type);
	}

	/// <summary>
	/// Blocks later updates and pop-ins, then slides the slot down to y -250 over 1 s and hides it.
	/// The slide is not tracked, so the Kill methods don't stop it.
	/// </summary>
	public void PlayerDefeated()
	{
		this.isDefeated = true;
		
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.DOAnchorPos(new Vector2(rt.anchoredPosition.x, -250f), 1f).OnComplete(() =>
		{
			go.SetActive(false);
		});
	}

	/// <summary>
	/// Cross-fades the two stats in the info box. With showInfoPercent false, the units row starts
	/// opaque and fades out while moving to y -50, and the percent row starts transparent at y 0
	/// and fades in while moving to y -22.5. With it true, the two rows swap roles. Colors keep the
	/// player's RGB, with alpha forced to 1 or 0 before each fade.
	/// </summary>
	public void UpdateDisplayedInfo()
	{
		if (player == null)
			return;

		// The parents of the texts are the rows that move. Every Graphic under a row fades with
		// it, including the soldier icon.
		RectTransform rtPercent = txtPercentage.transform.parent as RectTransform;
		RectTransform rtUnit = txtUnits.transform.parent as RectTransform;

		if (!showInfoPercent)
		{
			foreach (var g in rtUnit.GetComponentsInChildren<Graphic>())
				g.color = new Color(player.color.r, player.color.g, player.color.b, 1);

			foreach (var g in rtUnit.GetComponentsInChildren<Graphic>())
				g.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
			rtUnit.DOAnchorPos(new Vector2(rtUnit.anchoredPosition.x, -50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

			foreach (var g in rtPercent.GetComponentsInChildren<Graphic>())
				g.color = new Color(player.color.r, player.color.g, player.color.b, 0);
			rtPercent.anchoredPosition = new Vector2(rtPercent.anchoredPosition.x, 0);

			foreach (var g in rtPercent.GetComponentsInChildren<Graphic>())
				g.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
			rtPercent.DOAnchorPos(new Vector2(rtPercent.anchoredPosition.x, -22.5f), Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y");
		}
		else
		{
			foreach (var g in rtPercent.GetComponentsInChildren<Graphic>())
				g.color = new Color(player.color.r, player.color.g, player.color.b, 1);

			foreach (var g in rtPercent.GetComponentsInChildren<Graphic>())
				g.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
			rtPercent.DOAnchorPos(new Vector2(rtPercent.anchoredPosition.x, -50), Data.ani.castPlayerInfoOldCycle.duration).SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

			foreach (var g in rtUnit.GetComponentsInChildren<Graphic>())
				g.color = new Color(player.color.r, player.color.g, player.color.b, 0);
			rtUnit.anchoredPosition = new Vector2(rtUnit.anchoredPosition.x, 0);

			foreach (var g in rtUnit.GetComponentsInChildren<Graphic>())
				g.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
			rtUnit.DOAnchorPos(new Vector2(rtUnit.anchoredPosition.x, -22.5f), Data.ani.castPlayerInfoNewCycle.duration).SetCurve(Data.ani.castPlayerInfoNewCycle, "y");
		}
	}

	/// <summary>
	/// BlinkLightOff and BlinkLightOn start each other on completion, so once started the highlight
	/// fades between 0 and 1 forever; nothing in this class stops the chain.
	/// </summary>
	void BlinkLightOff()
	{
		lightOnHighlight.DOFade(0, lightBlinkTime)
			.OnComplete(BlinkLightOn);
	}

	void BlinkLightOn()
	{
		lightOnHighlight.DOFade(1, lightBlinkTime)
			.OnComplete(BlinkLightOff);
	}

	/// <summary>
	/// Popup tweens; KillPopupTweeners creates this list on first use.
	/// </summary>
	List<Tweener> popupTweeners;
	

	/// <summary>
	/// The popup scales in from zero on the in-curve while its alpha fades from 1 to 0 and it rises
	/// 50 units on the out-curve. It deactivates when the rise ends. Any popup already running is
	/// completed and cleared first.
	/// </summary>
	public void ShowPopup(string message)
	{
		KillPopupTweeners();

		// The inactive popup is the default target; the active branch disables it again and
		// switches to the active popup.
		cgInactivePopup.gameObject.SetActive(true);

		RectTransform rt = cgInactivePopup.GetComponent<RectTransform>();

		if (isActive)
		{
			cgInactivePopup.gameObject.SetActive(false);
			cgActivePopup.gameObject.SetActive(true);
			rt = cgActivePopup.GetComponent<RectTransform>();
			rt.anchoredPosition = activePopupRestPos;
			txtActivePopup.text = message;
			cgActivePopup.alpha = 1;
			popupTweeners.Add(cgActivePopup.DOFade(0, Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "alpha"));
		}
		else
		{
			rt.anchoredPosition = inactivePopupRestPos;
			txtInactivePopup.text = message;
			cgInactivePopup.alpha = 1;
			popupTweeners.Add(cgInactivePopup.DOFade(0, Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "alpha"));
		}

		// The scale and rise tweens below act on whichever popup rt now refers to.
		rt.localScale = new Vector3(0, 0, 1);
		popupTweeners.Add(rt.DOScaleX(1, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleX"));
		popupTweeners.Add(rt.DOScaleY(1, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleY"));
		popupTweeners.Add(rt.DOAnchorPos(rt.anchoredPosition + new Vector2(0, 50), Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "y")
				.OnComplete(() => { rt.gameObject.SetActive(false); }));

	}

	/// <summary>
	/// Completes each running popup tween, so its OnComplete hides the popup, then zeroes both
	/// alphas and starts a new list. The first call only zeroes the alphas and creates the list.
	/// </summary>
	void KillPopupTweeners()
	{
		if (popupTweeners == null)
		{
			cgActivePopup.alpha = 0;
			cgInactivePopup.alpha = 0;
			popupTweeners = new List<Tweener>();
		}
		else
		{
			foreach (var t in popupTweeners)
			{
				if (t != null)
					t.Kill(true);
			}

			cgActivePopup.alpha = 0;
			cgInactivePopup.alpha = 0;
			popupTweeners = new List<Tweener>();
		}
	}

	List<Tweener> emojiTweens;

	/// <summary>
	/// True from ShowEmoji until its last tween completes or KillEmojiTweeners runs. While it is
	/// set, further ShowEmoji calls are dropped, not queued.
	/// </summary>
	bool emojiShowing = false;
	/// <summary>
	/// The bubble for the current layout scales in on the in-curve and holds for 2.5 s. It then
	/// fades and rises 50 units, and the final tween hides it and clears emojiShowing.
	/// </summary>
	public void ShowEmoji(int emojiIndex)
	{
		if (emojiShowing)
			return;

		KillEmojiTweeners();

		lastEmojiIndex = emojiIndex;
		Image iconRef = emojiActive;
		if (!isActive)
			iconRef = emojiInactive;

		iconRef.sprite = Assets.Get<Sprite>("game_smiley_icon_" + emojiIndex);
		
		// Starts with the active bubble and switches to the inactive one when this player isn't
		// current, matching the choice of iconRef above.
		RectTransform bg = cgActiveEmoji.GetComponent<RectTransform>();
		bg.anchoredPosition = activeEmojiRestPos;
		CanvasGroup cg = cgActiveEmoji;

		if (!isActive)
		{
			bg = cgInactiveEmoji.GetComponent<RectTransform>();
			bg.anchoredPosition = inactiveEmojiRestPos;
			cg = cgInactiveEmoji;
		}

		bg.gameObject.SetActive(true);

		cg.alpha = 1;
		bg.localScale = new Vector3(0, 0, 1);

		emojiShowing = true;
		emojiTweens.Add(bg.DOScaleX(1, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleX"));
		emojiTweens.Add(bg.DOScaleY(1, Data.ani.cast_popupAlert_in.duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleY"));
		
		emojiTweens.Add(cg.DOFade(0, Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "alpha").SetDelay(2.5f));
		emojiTweens.Add(bg.DOAnchorPos(bg.anchoredPosition + new Vector2(0, 50), Data.ani.cast_popupAlert_out.duration).SetCurve(Data.ani.cast_popupAlert_out, "y").
			SetDelay(2.5f).OnComplete(() => { bg.gameObject.SetActive(false); emojiShowing = false;}));
	}

	/// <summary>
	/// Completes every emoji tween, so the last one's OnComplete hides the bubble. It then clears
	/// emojiShowing, zeroes both alphas and starts a new list. The first call only zeroes the
	/// alphas and creates the list.
	/// </summary>
	void KillEmojiTweeners()
	{
		if (emojiTweens == null)
		{
			cgActiveEmoji.alpha = 0;
			cgInactiveEmoji.alpha = 0;
			emojiTweens = new List<Tweener>();
		}
		else
		{
			foreach (var t in emojiTweens)
			{
				if (t != null)
					t.Kill(true);
			}

			emojiShowing = false;

			cgActiveEmoji.alpha = 0;
			cgInactiveEmoji.alpha = 0;
			emojiTweens = new List<Tweener>();
		}
	}


}
