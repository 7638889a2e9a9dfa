/*
 * Drives one player's slot in the in-game player bar, which has an "active" half for the player
 * whose turn it is and an "inactive" half for everyone else. The constructor finds each child
 * widget by path and records rest positions. Setup then binds a Player, and on later calls
 * UpdatePlayerInfo compares isActive with prevActive to decide which half pops up and which pops
 * down. Each half's DOTween animations are kept in their own list, so the next transition can kill
 * them before starting new ones; popups and emojis use the same kill-then-rebuild pattern. Under
 * fast-forward the halves are hidden or skipped at once instead of animated.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Plain class with no base type, so it has no Unity update loop; all motion comes from tweens and
/// DOTween callbacks started by its methods.
/// </summary>
public class GamePlayerCast {
  public GameObject go;
  /// <summary>
  /// Tinted with the player's colour index in Setup.
  /// </summary>
  private Image bkgPanel;

  public GameObject active;
  private TextMeshProUGUI txtName;
  private Image bkgPanelTopActive;
  private AvatarRing avatarActive;
  private TextMeshProUGUI txtcardsActive;
  private Image emojiActive;
  private Image robotPanelActive;
  /// <summary>
  /// Three bar markers whose anchored positions the phase light jumps between, indexed by game mode
  /// minus one.
  /// </summary>
  private RectTransform[] lightsOff;
  private Image lightOn;
  private Image lightOnHighlight;
  private TextMeshProUGUI txtPhase;

  public GameObject inactive;
  public AvatarRing avatarInactive;
  private TextMeshProUGUI txtCardsInactive;
  private Image emojiInactive;
  private Image robotPanelInactive;
  private TextMeshProUGUI txtPercentage;
  private TextMeshProUGUI txtUnits;
  private Image iconSoldier;

  /// <summary>
  /// Ticker on the active panel's black background; UpdatePlayerInfo gives it the current mode's
  /// text.
  /// </summary>
  private Ticker phaseTicker;
  private RectTransform cardBGActive, cardBGInactive;
  private RectTransform activePanel;
  private RectTransform activeRing;
  /// <summary>
  /// Five card icons per half; with N cards the first N are shown, so more than five cards still
  /// shows five icons and the count is carried by the text.
  /// </summary>
  private RectTransform[] imgCardsActive;
  private RectTransform[] imgCardsInactive;
  /// <summary>
  /// Shared by both card updaters. Starting at -1 means the first update, even with zero cards,
  /// counts as a change and plays the scale animation.
  /// </summary>
  private int prevCardCount = -1;

  public RectTransform rectTransform { get; private set; }

  public bool isActive;
  /// <summary>
  /// isActive from the previous UpdatePlayerInfo; the pair detects turn start and turn end.
  /// </summary>
  private bool prevActive;

  /// <summary>
  /// Static, so one flag picks percentage or units for every slot at once. UpdateDisplayedInfo
  /// reads it but never flips it; the caller must.
  /// </summary>
  public static bool showInfoPercent;

  public Player player { get; private set; }
  public int orderIndex { get; private set; }

  /// <summary>
  /// Length of each half of the highlight blink, so one fade-out plus fade-in takes 1 second.
  /// </summary>
  private float lightBlinkTime = 0.5f;
  /// <summary>
  /// Rest positions captured in the constructor; pop-in tweens return to them and pop-out resets
  /// restore them.
  /// </summary>
  private Vector2 activePanelRestPos;
  private Vector2 activeRingRestPos;

  private Vector2 inactiveAvatarRestPos;
  private Vector2 inactivePercentRestPos;
  private Vector2 inactiveUnitRestPos;
  public RectTransform inactiveCardTarget;

  private CanvasGroup cgActivePopup;
  private CanvasGroup cgInactivePopup;
  private Vector2 activePopupRestPos;
  private Vector2 inactivePopupRestPos;
  private TextMeshProUGUI txtActivePopup;
  private TextMeshProUGUI txtInactivePopup;

  private CanvasGroup cgActiveEmoji;
  private CanvasGroup cgInactiveEmoji;
  private Vector2 activeEmojiRestPos;
  private Vector2 inactiveEmojiRestPos;

  /// <summary>
  /// Set by PlayerDefeated. Afterwards UpdatePlayerInfo returns at its first check and both
  /// Activate methods return before animating; Setup clears it.
  /// </summary>
  public bool isDefeated;
  /// <summary>
  /// While true, refreshes leave the inactive card icons and count untouched; Setup clears it.
  /// </summary>
  public bool cardBonusIncoming;

  private bool prevFastForward;

  private float ffSpeed = 1f;

  /// <summary>
  /// Delays passed to the avatar pop animations; the active pop-up starts 0.45 s in, later than the
  /// others.
  /// </summary>
  private float inactiveAvatarPopDownDelay = 0.2f;
  private float inactiveAvatarPopUpDelay = 0.2f;
  private float activeAvatarPopUpDelay = 0.45f;
  private float activeAvatarPopDownDelay = 0.2f;

  /// <summary>
  /// Z angle in degrees that the card background spins to or from when a half pops in or out.
  /// </summary>
  private float cardRotAngle = 30f;

  /// <summary>
  /// Created lazily by KillActiveTweens and KillInactiveTweens, which run before any Add, so they
  /// stay null until the first animated transition.
  /// </summary>
  private List<Tweener> inactiveTweens;
  private List<Tweener> activeTweens;

  /// <summary>
  /// Most recent slot-shift tween, kept so the next shift can finish it first.
  /// </summary>
  private Tweener twnInactivePanel;

  /// <summary>
  /// Paths are relative to go or to its active and inactive children, so the prefab hierarchy must
  /// match these strings. Rest positions are read here, before any tween has moved the widgets.
  /// </summary>
  public GamePlayerCast(GameObject go) {
    this.go = go;
    rectTransform = go.GetComponent<RectTransform>();
    bkgPanel = BaseCore.Get<Image>(go, "bkgPanel");

    active = BaseCore.Get<Transform>(go, "active").gameObject;
    inactive = BaseCore.Get<Transform>(go, "inactive").gameObject;

    txtName = BaseCore.Get<TextMeshProUGUI>(go, "bkgPanel/txtName");

    bkgPanelTopActive = BaseCore.Get<Image>(active, "bkgBlack/bkgPanelTop");
    avatarActive = BaseCore.Get<AvatarRing>(active, "waistRing");
    txtcardsActive = BaseCore.Get<TextMeshProUGUI>(active, "waistRing/bkgCards/imgCard0/txtCards");
    emojiActive = BaseCore.Get<Image>(active, "bkgEmoji/iconEmoji");
    robotPanelActive = BaseCore.Get<Image>(active, "waistRing/aiPanel");
    // Collects bar0, bar1 and bar2.
    lightsOff = new RectTransform[3];
    for(int i =0;i<3;i++) {
      lightsOff[i] = BaseCore.Get<RectTransform>(active, "bkgBlack/panelContents/bar" + i);
    }
    lightOn = BaseCore.Get<Image>(active, "bkgBlack/panelContents/light");
    lightOnHighlight = BaseCore.Get<Image>(active, "bkgBlack/panelContents/light/highlight");
    txtPhase = BaseCore.Get<TextMeshProUGUI>(active, "bkgBlack/panelContents/txtPhase");

    avatarInactive = BaseCore.Get<AvatarRing>(inactive, "shouldersRing");
    txtCardsInactive = BaseCore.Get<TextMeshProUGUI>(inactive, "shouldersRing/bkgCards/imgCard0/txtCards");
    emojiInactive = BaseCore.Get<Image>(inactive, "bkgEmoji/iconEmoji");
    robotPanelInactive = BaseCore.Get<Image>(inactive, "shouldersRing/aiPanel");

    txtPercentage = BaseCore.Get<TextMeshProUGUI>(inactive, "bkgInfo/percent/txtPercentage");
    txtUnits = BaseCore.Get<TextMeshProUGUI>(inactive, "bkgInfo/units/txtUnits");
    iconSoldier = BaseCore.Get<Image>(inactive, "bkgInfo/units/iconSoldier");

    cardBGActive = BaseCore.Get<RectTransform>(active, "waistRing/bkgCards");
    cardBGInactive = BaseCore.Get<RectTransform>(inactive, "shouldersRing/bkgCards");

    activePanel = BaseCore.Get<RectTransform>(active, "bkgBlack");
    activeRing = BaseCore.Get<RectTransform>(active, "waistRing");

    phaseTicker = BaseCore.Get<Ticker>(active, "bkgBlack");

    imgCardsActive = new RectTransform[5];
    for(int i =0;i<5;i++) {
      imgCardsActive[i] = BaseCore.Get<RectTransform>(active, "waistRing/bkgCards/imgCard" + i);
    }

    imgCardsInactive = new RectTransform[5];
    for (int i = 0; i < 5; i++) {
      imgCardsInactive[i] = BaseCore.Get<RectTransform>(inactive, "shouldersRing/bkgCards/imgCard" + i);
    }


    // Read now, while the layout is untouched, because the activate methods first move these
    // widgets to a start pose before tweening back.
    activeRingRestPos = activeRing.anchoredPosition;
    activePanelRestPos = activePanel.anchoredPosition;

    inactiveAvatarRestPos = avatarInactive.GetComponent<RectTransform>().anchoredPosition;
    inactiveUnitRestPos = BaseCore.Get<RectTransform>(inactive, "bkgInfo/units").anchoredPosition;
    inactivePercentRestPos = BaseCore.Get<RectTransform>(inactive, "bkgInfo/percent").anchoredPosition;

    inactiveCardTarget = BaseCore.Get<RectTransform>(inactive, "cardTarget");

    cgActivePopup = BaseCore.Get<CanvasGroup>(active, "bkgPopup");
    cgInactivePopup = BaseCore.Get<CanvasGroup>(inactive, "bkgPopup");
    activePopupRestPos = cgActivePopup.GetComponent<RectTransform>().anchoredPosition;
    inactivePopupRestPos = cgInactivePopup.GetComponent<RectTransform>().anchoredPosition;
    txtActivePopup = BaseCore.Get<TextMeshProUGUI>(active, "bkgPopup/txtPopup");
    txtInactivePopup = BaseCore.Get<TextMeshProUGUI>(inactive, "bkgPopup/txtPopup");

    // Popups stay hidden until ShowPopup enables one.
    cgActivePopup.gameObject.SetActive(false);
    cgInactivePopup.gameObject.SetActive(false);

    cgActiveEmoji = BaseCore.Get<CanvasGroup>(active, "bkgEmoji");
    cgInactiveEmoji = BaseCore.Get<CanvasGroup>(inactive, "bkgEmoji");
    activeEmojiRestPos = cgActiveEmoji.GetComponent<RectTransform>().anchoredPosition;
    inactiveEmojiRestPos = cgInactiveEmoji.GetComponent<RectTransform>().anchoredPosition;
  }

  /// <summary>
  /// Rebinds the slot to a player and clears the per-game flags. A null player hides the whole slot
  /// and returns, so no player field is read.
  /// </summary>
  public void Setup(int index, Player player, bool activePlayer) {
    this.player = player;

    orderIndex = index;

    isDefeated = false;
    cardBonusIncoming = false;

    go.SetActive(!(player == null));
    if (!go.activeSelf) return;

    txtName.text = player.name;
    // Outline colour is chosen from the player's colour index.
    txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

    Config.SetSpriteColor(bkgPanel, player.idxColor);

    Config.SetSpriteColor(bkgPanelTopActive, player.idxColor);
    // The AI badge on both halves is shown only for AI players and only then tinted.
    robotPanelActive.gameObject.SetActive(player.isAi);
    robotPanelInactive.gameObject.SetActive(player.isAi);
    if (player.isAi) {
      Config.SetSpriteColor(robotPanelActive, player.idxColor);
      Config.SetSpriteColor(robotPanelInactive, player.idxColor);
    }

    // The player's actual colour, not the index, tints the percentage, units and soldier icon.
    Color playerExclaimColor = player.color;

    Config.SetSpriteColor(lightOn, player.idxColor);
    Config.SetSpriteColor(lightOnHighlight, player.idxColor);
    // Starts the endless highlight blink loop.
    BlinkLightOn();
    

    txtPercentage.color = playerExclaimColor;
    txtUnits.color = playerExclaimColor;
    iconSoldier.color = playerExclaimColor;

    SetupAvatar(index);

    // Hides the emoji groups, which are the parents of the emoji icons.
    emojiActive.transform.parent.gameObject.SetActive(false);
    emojiInactive.transform.parent.gameObject.SetActive(false);

    cgActivePopup.alpha = 0;
    cgInactivePopup.alpha = 0;

    // prevActive is set opposite to activePlayer so the next UpdatePlayerInfo sees a transition.
    // For an active player, prevActive false and isActive true takes the turn-start branch, which
    // hides the inactive half and pops in the active one.
    if (activePlayer) {
      prevActive = false;
    } else {
      prevActive = true;
    }

    UpdateDisplayedInfo();

    // setup = true lets the tutorial branch fix the halves on this first call.
    UpdatePlayerInfo(activePlayer, true);
  }

  public void SetupAvatar(int index) {
    // An index above -1 selects a built-in avatar from Data.avatars. Otherwise the texture is
    // fetched by URL and the callback sets it on both rings when it arrives. Colour is applied at
    // once in both cases, and index + 1 is passed to both rings.
    if(player.avatarIdx > -1) {
      avatarActive.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, index + 1);
      avatarInactive.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor, index + 1);
    } else {
      Assets.GetAvatarTexture(player.avatarUrl, (Texture2D tex) => {
        avatarActive.SetAvatarImage(tex);
        avatarInactive.SetAvatarImage(tex);
      });
    }

    avatarActive.SetColor(player.idxColor);
    avatarInactive.SetColor(player.idxColor);
  }

  /// <summary>
  /// Order matters. Defeated and null players return first, the tutorial setup call fixes the
  /// halves once, the get-ready screen hides the slot, and fast-forward changes are handled before
  /// turn changes.
  /// </summary>
  public void UpdatePlayerInfo(bool activePlayer, bool setup = false) {

    if (isDefeated) {
      Debug.Log(player.name + " is defeated!");
      return; //Player is already defeated
    }

    if (player == null) return;

    // Tutorial games show the human only on the active half and an AI only on the inactive half,
    // with no turn logic on the setup call.
    if(Settings.isTutorialGame && setup) {
      if(!player.isAi) {
        ActivateActive();
        inactive.SetActive(false);
      } else {
        ActivateInactive();
        active.SetActive(false);
      }
      return;
    }
    

    isActive = activePlayer;

    bool isFastForward = GameManager.game.isFastForward;

    // During the get-ready screen the whole slot is hidden and all its tweens are killed.
    if (UIManagerCast.game.isShowingGetReady) {
      Hide();
      return;
    }

    // Undoes an earlier Hide once the get-ready screen is gone.
    go.SetActive(true);

    // On the call where fast-forward turns on, inactive slots are hidden at once, because
    // DeactivateInactive skips its animation under fast-forward. The method then returns without
    // updating info or prevActive.
    if (isFastForward && !UIManagerCast.game.prevFastFoward) { //Fast forward activated
      if (!isActive) {
        DeactivateInactive();
      }
      return;

    } else if (!isFastForward && UIManagerCast.game.prevFastFoward) { //Fast forward was deactivated
      if (!isActive) {
        ActivateInactive();
      }
    }

    // A player with no countries gets the inactive half hidden but no active half.
    if (isActive && !prevActive) { //Active player just started turn
      DeactivateInactive();
      if(player.countriesOwn.Length > 0) {
        ActivateActive();
      }
      
    } else if (!isActive && prevActive) { //Active player just ended turn
      DeactivateActive();
      if (player.countriesOwn.Length > 0) {
        ActivateInactive();
      }
      
    }

    // If both halves ended up hidden, for example after fast-forward hid them, the half matching
    // activePlayer is shown again.
    if (!active.gameObject.activeSelf && !inactive.gameObject.activeSelf) {
      if (activePlayer) {
        ActivateActive();
      } else {
        ActivateInactive();
      }
      
     
    }

    if (isActive) { //Info for active player
      phaseTicker.SetText(Data.copy.ui_game_modes[(int)GameManager.game.mode]);
      // Max(mode - 1, 0) maps mode 0 and mode 1 to bar0, mode 2 to bar1 and mode 3 to bar2.
      lightOn.rectTransform.anchoredPosition = lightsOff[Mathf.Max((int)GameManager.game.mode - 1,0)].anchoredPosition;
      UpdateActiveCards();
    } else { //Info for inactive players 
      // The ownership fraction is scaled by 100 and rounded, so 0.374 gives "37<sup>%", where the
      // TextMeshPro tag draws % as a superscript.
      txtPercentage.text = Mathf.RoundToInt((UIManager.game.players.GetPlayerCountriesOwnershipPercent(player) * 100)) + "<sup>%";
      txtUnits.text = UIManager.game.players.GetPlayerTotalUnits(player).ToString();
      // Skipped while a card bonus is incoming so the count does not jump early.
      if(!cardBonusIncoming) UpdateInactiveCards();
    }

    // Stored for the next call's transition check.
    prevActive = isActive;
    prevFastForward = isFastForward;

  }

  public void DarkenAvatar(bool value) {
    // Darkens or restores both rings, so whichever half is visible matches.
    avatarActive.Animation().DarkenAvatar(value, Data.ani.trayOpen, "fade");
    avatarInactive.Animation().DarkenAvatar(value, Data.ani.trayOpen, "fade");
  }

  public void ClearAvatar() {
    avatarActive.UnloadAvatar();
    avatarInactive.UnloadAvatar();
  }

  /// <summary>
  /// Hides the current half; under fast-forward both deactivate methods hide it at once.
  /// </summary>
  public void OnFastForward() {
    if (isActive) {
      DeactivateActive();

    } else {
      DeactivateInactive();
    }
  }

  /// <summary>
  /// When the count differs from the last one either updater saw, all five icons, hidden ones too,
  /// start a scale tween to 2 over half the castActiveCardGet duration, shaped by its curve.
  /// Visibility is then set on every call: with 3 cards, icons 0 to 2 are shown and 3 to 4 hidden.
  /// </summary>
  public void UpdateActiveCards() {
    if (player.cards.Count != prevCardCount) { //number of cards has changed, do animation
      foreach (RectTransform rect in imgCardsActive) {
        rect.DOScale(2, Data.ani.castActiveCardGet.duration / 2f).SetCurve(Data.ani.castActiveCardGet, "scale");
      }
    }

    for (int i = 0; i < 5; i++) {
      if(i<player.cards.Count) {
        imgCardsActive[i].gameObject.SetActive(true);
      } else {
        imgCardsActive[i].gameObject.SetActive(false);
      }
    }

    // Zero cards shows no label rather than "0".
    if(player.cards.Count <= 0) {
      txtcardsActive.text = string.Empty;
    } else {
      txtcardsActive.text = player.cards.Count + "";
    }
    
    prevCardCount = player.cards.Count;
  }

  /// <summary>
  /// Unlike the active version, visibility is set only when the count changed, so an unchanged
  /// count leaves the icons as they are.
  /// </summary>
  public void UpdateInactiveCards() {
    if (player.cards.Count != prevCardCount) { //number of cards has changed, do animation
      for(int i = 0; i < 5; i++) {
        if (i < player.cards.Count) {
          imgCardsInactive[i].gameObject.SetActive(true);
        } else {
          imgCardsInactive[i].gameObject.SetActive(false);
        }
      }

      foreach(RectTransform rect in imgCardsInactive) {
        rect.DOScale(2, Data.ani.castActiveCardGet.duration / 2f).SetCurve(Data.ani.castActiveCardGet, "scale");
      }
    }
    if (player.cards.Count <= 0) {
      txtCardsInactive.text = string.Empty;
    } else {
      txtCardsInactive.text = player.cards.Count + "";
    }
    prevCardCount = player.cards.Count;
  }

  /// <summary>
  /// Pops the active half in. The panel starts at y -275 and the ring at y -100, both at zero
  /// scale, and they tween back to rest at full scale while the card background spins from 30
  /// degrees to zero and grows from nothing. Popup and emoji tweens are cleared first. Under
  /// fast-forward or after defeat it returns before enabling the half.
  /// </summary>
  void ActivateActive() {
    KillPopupTweeners();
    KillEmojiTweeners();

    bool fastforward = GameManager.game.isFastForward;
    if (fastforward || isDefeated) {
      return; //Skip animations and just update info
    }
    KillActiveTweens();

    active.SetActive(true);

    //Panel shift down animation

    Vector2 oldBkgPosition = activePanelRestPos;
    // Only y moves; x stays where it is.
    activePanel.anchoredPosition = new Vector2(activePanel.anchoredPosition.x, -275);
    activePanel.localScale = new Vector3(0,0,1);

    Vector2 targetMaskPosition = activeRingRestPos;
    activeRing.anchoredPosition = new Vector3(activeRing.anchoredPosition.x, -100);
    activeRing.localScale = new Vector3(0, 0, 1);

    // Each tween is recorded so KillActiveTweens can stop it on the next transition.
    activeTweens.Add(activePanel.DOAnchorPos(oldBkgPosition, Data.ani._castActivePanelPopUp.duration).SetCurve(Data.ani._castActivePanelPopUp, "y"));
    activeTweens.Add(activePanel.DOScaleX(1, Data.ani._castActivePanelPopUp.duration).SetCurve(Data.ani._castActivePanelPopUp, "scaleX"));
    activeTweens.Add(activePanel.DOScaleY(1, Data.ani._castActivePanelPopUp.duration).SetCurve(Data.ani._castActivePanelPopUp, "scaleY"));

    activeTweens.Add(activeRing.DOAnchorPos(targetMaskPosition, Data.ani._castActiveAvatarPopUp.duration).SetCurve(Data.ani._castActiveAvatarPopUp, "y"));
    activeTweens.Add(activeRing.DOScaleX(1, Data.ani._castActiveAvatarPopUp.duration).SetCurve(Data.ani._castActiveAvatarPopUp, "scaleX"));
    activeTweens.Add(activeRing.DOScaleY(1, Data.ani._castActiveAvatarPopUp.duration).SetCurve(Data.ani._castActiveAvatarPopUp, "scaleY"));

    //Card animation
    cardBGActive.localEulerAngles = new Vector3(0, 0, cardRotAngle);
    cardBGActive.localScale = Vector3.zero;

    activeTweens.Add(cardBGActive.DOLocalRotate(Vector3.zero, Data.ani.castActiveCardPopUp.duration, RotateMode.FastBeyond360)
      .SetCurve(Data.ani.castActiveCardPopUp, "rot"));
    activeTweens.Add(cardBGActive.DOScale(1, Data.ani.castActiveCardPopUp.duration)
      .SetCurve(Data.ani.castActiveCardPopUp, "scale"));

    avatarActive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, activeAvatarPopUpDelay);

  }

  /// <summary>
  /// Reverse of ActivateActive: panel and ring sink and shrink, and the card background spins out
  /// to 30 degrees and shrinks. Under fast-forward the half is hidden at once with no tweens.
  /// </summary>
  private void DeactivateActive() {
    KillPopupTweeners();
    KillEmojiTweeners();

    bool fastforward = GameManager.game.isFastForward;
    if (fastforward) {
      active.SetActive(false); //Deactivate immediately and skip animations
      return;
    }
    KillActiveTweens();

    //Panel shift animation
    Vector2 bkgOldPos = activePanel.anchoredPosition;
    // The start position is captured in bkgOldPos first, so the delayed reset can put the panel
    // back.
    activeTweens.Add(activePanel.DOAnchorPos(new Vector2(activePanel.anchoredPosition.x, -275), Data.ani.castActivePanelPopDown.duration * (fastforward ? ffSpeed : 1f))
      .SetCurve(Data.ani.castActivePanelPopDown, "y"));
    activeTweens.Add(activePanel.DOScaleX(0, Data.ani.castActivePanelPopDown.duration * (fastforward ? 1f : ffSpeed))
      .SetCurve(Data.ani.castActivePanelPopDown, "scaleX"));
    activeTweens.Add(activePanel.DOScaleY(0, Data.ani.castActivePanelPopDown.duration * (fastforward ? 1f : ffSpeed))
      .SetCurve(Data.ani.castActivePanelPopDown, "scaleX"));

    Vector2 ringMaskOldPos = activeRing.anchoredPosition;
    activeTweens.Add(activeRing.DOAnchorPos(new Vector2(activeRing.anchoredPosition.x, -100), Data.ani.castActiveAvatarPopDown.duration * (fastforward ? ffSpeed : 1f))
      .SetCurve(Data.ani.castActiveAvatarPopDown, "y"));
    activeTweens.Add(activeRing.DOScaleX(0, Data.ani.castActiveAvatarPopDown.duration * (fastforward ? ffSpeed : 1f))
      .SetCurve(Data.ani.castActiveAvatarPopDown, "scaleX"));
    activeTweens.Add(activeRing.DOScaleY(0, Data.ani.castActiveAvatarPopDown.duration * (fastforward ? ffSpeed : 1f))
      .SetCurve(Data.ani.castActiveAvatarPopDown, "scaleY"));

    //Icon rotate out
    cardBGActive.localEulerAngles = Vector3.zero;
    // The card background is set upright at full size so the spin-out starts from a known pose,
    // even if a pop-in was cut short.
    cardBGActive.localScale = Vector3.one;
    activeTweens.Add(cardBGActive.DOLocalRotate(new Vector3(0, 0, cardRotAngle), Data.ani.castActiveCardPopDown.duration, RotateMode.Fast)
      .SetCurve(Data.ani.castActiveCardPopDown, "rot"));
    activeTweens.Add(cardBGActive.DOScale(0, Data.ani.castActiveCardPopDown.duration)
      .SetCurve(Data.ani.castActiveCardPopDown, "scale"));

    avatarActive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, activeAvatarPopDownDelay);


    // After the larger of the two delay-plus-duration sums, panel and ring get their captured
    // positions and full scale back and the half is hidden, so the next ActivateActive starts from
    // clean transforms.
    DOVirtual.DelayedCall(Mathf.Max(Data.ani.castActiveCardPopDown.delay + Data.ani.castActiveAvatarPopDown.duration, Data.ani.castActivePanelPopDown.delay + Data.ani.castActivePanelPopDown.duration), 
      () => {
      activePanel.anchoredPosition = bkgOldPos;
      activeRing.anchoredPosition = ringMaskOldPos;
      activePanel.localScale = Vector3.one;
      activeRing.localScale = Vector3.one;
      active.SetActive(false);
    } );
  }

  /// <summary>
  /// Pops the inactive half in: the avatar ring rises from y -300 to its rest spot while scaling
  /// up, the info box scales up from zero, and the card background spins in from 30 degrees.
  /// </summary>
  void ActivateInactive() {
    KillPopupTweeners();
    KillEmojiTweeners();

    // A player with no countries gets no inactive half; this is checked before the fast-forward
    // test.
    if (player.countriesOwn.Length == 0) {
      return;
    }

    bool fastforward = GameManager.game.isFastForward;
    if (fastforward || isDefeated) {
      return; //Skip animations and just update info
    }
    KillInactiveTweens();

    inactive.SetActive(true);

    RectTransform inactiveAvatarRing = avatarInactive.GetComponent<RectTransform>();
    // The ring is put at rest first, so the tween target is its rest position, and then it is
    // dropped to y -300.
    inactiveAvatarRing.anchoredPosition = inactiveAvatarRestPos;
    inactiveAvatarRing.localScale = new Vector3(0, 0, 1);
    Vector2 targetMaskPosition = inactiveAvatarRing.anchoredPosition;
    inactiveAvatarRing.anchoredPosition = new Vector2(targetMaskPosition.x, -300);

    // The info box is looked up by path on each call.
    RectTransform inactiveInfoBkg = BaseCore.Get<RectTransform>(inactive, "bkgInfo");
    inactiveInfoBkg.localScale = new Vector3(0, 0, 1);

    inactiveTweens.Add(inactiveAvatarRing.DOAnchorPos(targetMaskPosition, Data.ani._castInactiveAvatarPopUp.duration)
      .SetCurve(Data.ani._castInactiveAvatarPopUp, "y"));

    inactiveTweens.Add(inactiveAvatarRing.DOScaleX(1, Data.ani._castInactiveAvatarPopUp.duration).SetCurve(Data.ani._castInactiveAvatarPopUp, "scaleX"));
    inactiveTweens.Add(inactiveAvatarRing.DOScaleY(1, Data.ani._castInactiveAvatarPopUp.duration).SetCurve(Data.ani._castInactiveAvatarPopUp, "scaleY"));

    inactiveTweens.Add(inactiveInfoBkg.DOScaleX(1, Data.ani._castInactivePanelPopUp.duration).SetCurve(Data.ani._castInactivePanelPopUp, "scaleX"));
    inactiveTweens.Add(inactiveInfoBkg.DOScaleY(1, Data.ani._castInactivePanelPopUp.duration).SetCurve(Data.ani._castInactivePanelPopUp, "scaleY"));

    //Card animation
    cardBGInactive.localEulerAngles = new Vector3(0, 0, cardRotAngle);
    cardBGInactive.localScale = Vector3.zero;

    inactiveTweens.Add(cardBGInactive.DOLocalRotate(Vector3.zero, Data.ani.castInactiveCardPopUp.duration, RotateMode.FastBeyond360)
      .SetCurve(Data.ani.castInactiveCardPopUp, "rot"));
    inactiveTweens.Add(cardBGInactive.DOScale(1, Data.ani.castInactiveCardPopUp.duration)
      .SetCurve(Data.ani.castInactiveCardPopUp, "scale"));

    // Restarts the units and percentage cross-fade for the freshly shown half.
    UpdateDisplayedInfo();

    avatarInactive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, inactiveAvatarPopUpDelay);

  }

  /// <summary>
  /// Pops the inactive half out: the info box shrinks, the card background spins out, and the
  /// avatar ring shrinks while sinking to y -300. Under fast-forward the half is hidden at once.
  /// </summary>
  void DeactivateInactive() {
    KillPopupTweeners();
    KillEmojiTweeners();

    if (GameManager.game.isFastForward) {
      inactive.SetActive(false);
      return;
    }
    KillInactiveTweens();

    RectTransform inactiveInfoBkg = BaseCore.Get<RectTransform>(inactive, "bkgInfo");
    inactiveInfoBkg.localScale = Vector3.one;
    inactiveTweens.Add(inactiveInfoBkg.DOScaleX(0, Data.ani.castInactivePanelPopDown.duration)
      .SetCurve(Data.ani.castInactivePanelPopDown, "scale"));

    RectTransform inactiveAvatarRing = avatarInactive.GetComponent<RectTransform>();
    // The ring is reset to rest first, so oldPos is the rest position even if a pop-in was
    // interrupted.
    inactiveAvatarRing.anchoredPosition = inactiveAvatarRestPos;
    inactiveAvatarRing.localScale = Vector3.one;
    Vector2 oldPos = inactiveAvatarRing.anchoredPosition;
    Vector2 targetMaskPosition = new Vector2(oldPos.x, -300);


    //Icon rotate out
    cardBGInactive.localEulerAngles = Vector3.zero;
    cardBGInactive.localScale = Vector3.one;
    inactiveTweens.Add(cardBGInactive.DOLocalRotate(new Vector3(0, 0, cardRotAngle), Data.ani.castInactiveCardPopDown.duration, RotateMode.FastBeyond360)
      .SetCurve(Data.ani.castInactiveCardPopDown, "rot"));
    inactiveTweens.Add(cardBGInactive.DOScale(Vector3.zero, Data.ani.castInactiveCardPopDown.duration)
      .SetCurve(Data.ani.castInactiveCardPopDown, "scale"));

    avatarInactive.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, inactiveAvatarPopDownDelay);

    inactiveTweens.Add(inactiveAvatarRing.DOScaleX(0, Data.ani.castInactiveAvatarPopDown.duration).SetCurve(Data.ani.castInactiveAvatarPopDown, "scaleX"));
    inactiveTweens.Add(inactiveAvatarRing.DOScaleY(0, Data.ani.castInactiveAvatarPopDown.duration).SetCurve(Data.ani.castInactiveAvatarPopDown, "scaleY"));

    inactiveTweens.Add(inactiveAvatarRing.DOAnchorPos(targetMaskPosition, Data.ani.castInactiveAvatarPopDown.duration)
      .SetCurve(Data.ani.castInactiveAvatarPopDown, "y"));

    // After the longer of the two pop-downs, ring position and scale and the info box scale are
    // restored and the half is hidden, ready for the next ActivateInactive.
    DOVirtual.DelayedCall(Mathf.Max(Data.ani.castInactiveAvatarPopDown.delay + Data.ani.castInactiveAvatarPopDown.duration, Data.ani.castInactivePanelPopDown.delay + Data.ani.castInactivePanelPopDown.duration), 
      () => {
      inactiveAvatarRing.anchoredPosition = oldPos;
      inactiveAvatarRing.localScale = Vector3.one;
      inactiveInfoBkg.localScale = Vector3.one;
      inactive.SetActive(false);
    });
  }

  /// <summary>
  /// The first call only creates the list. Later calls kill each stored tween where it stands,
  /// without completing it, and start a fresh list.
  /// </summary>
  private void KillActiveTweens() {
    if (activeTweens == null) {
      activeTweens = new List<Tweener>();
      return;
    }
    foreach (Tweener twn in activeTweens) {
      if (twn != null) twn.Kill();
    }
    activeTweens = new List<Tweener>();
  }

  private void KillInactiveTweens() {
    if (inactiveTweens == null) {
      inactiveTweens = new List<Tweener>();
      return;
    }
    foreach (Tweener twn in inactiveTweens) {
      if (twn != null) twn.Kill();
    }
    inactiveTweens = new List<Tweener>();
  }

  /// <summary>
  /// Slides the slot to x = 150 + 190 * index, y 0; index 2 lands at x 530. The last slot in
  /// uiPlayers instead drops to (175, -400), jumps across at that depth and then rises into place.
  /// Under fast-forward the vertical legs take 0.1 s and the horizontal slide 0.2 s.
  /// </summary>
  public void AnimatePanelPosition(int index) {
    // Kill(true) completes the previous shift, so the panel is on its previous target before the
    // new tween starts.
    if (twnInactivePanel != null) twnInactivePanel.Kill(true);
    bool fastForward = false;
    if (GameManager.game.isFastForward) fastForward = true;
    if (index == UIManagerCast.game.uiPlayers.Count - 1) {
      float duration = Data.ani.castPanelShiftVertical.duration;
      if (fastForward) duration = 0.1f;

      twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(175, -400), duration, true)
        .SetCurve(Data.ani.castPanelShiftVerticalDown, "y")
        .OnComplete(() => {
          // With index 2 the panel jumps to x 555 at y -400 and then rises to (530, 0).
          rectTransform.anchoredPosition = new Vector2(175 + (190 * index), -400);
          float durationUp = Data.ani.castPanelShiftVerticalUp.duration;
          if (fastForward) durationUp = 0.1f;
          twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150 + (190 * (index)), 0), durationUp, true)
            .SetCurve(Data.ani.castPanelShiftVerticalUp, "y");
        });

    } else {
      float duration = Data.ani.castPanelShiftHorizontal.duration;
      if (fastForward) duration = 0.2f;
      twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150 + (190 * (index)), 0), duration, true)
        .SetCurve(Data.ani.castPanelShiftHorizontal, "x");
    }
  }

  /// <summary>
  /// Same horizontal slide to x = 150 + 190 * index, without the last-slot dip.
  /// </summary>
  public void AnimatePanelPositionDefeatedPlayer(int index) {
    if (twnInactivePanel != null) twnInactivePanel.Kill(true);
    float duration = Data.ani.castPanelShiftHorizontal.duration;
    if (GameManager.game.isFastForward) duration = 0.2f;
    twnInactivePanel = rectTransform.DOAnchorPos(new Vector2(150 + (190 * (index)), 0), duration, true)
      .SetCurve(Data.ani.castPanelShiftHorizontal, "x");
  }

  public void Show() {
    // Kills all four tween groups before showing both halves, so no pending tween fights the shown
    // state.
    KillPopupTweeners();
    KillEmojiTweeners();
    KillActiveTweens();
    KillInactiveTweens();

    go.SetActive(true);
    active.SetActive(true);
    inactive.SetActive(true);
  }

  public void Hide() {
    // Kills all tween groups, then hides the slot and both halves.
    KillActiveTweens();
    KillInactiveTweens();
    KillPopupTweeners();
    KillEmojiTweeners();

    go.SetActive(false);
    active.SetActive(false);
    inactive.SetActive(false);
  }

  public void SetPlayerAnimation(DAvatar.AvatarAnimationType type) {
    // Plays on the ring of the half that is currently in use.
    if (isActive) {
      avatarActive.Animation().PlayRandomAnimation(type);
    } else {
      avatarInactive.Animation().PlayRandomAnimation(type);
    }
  }

  public void SetPlayerAnimationIfMatch(Player player, DAvatar.AvatarAnimationType type) {
    // Compares by reference, so only this slot's own Player object matches.
    if (this.player != player) return;
    SetPlayerAnimation(type);
  }

  public void PlayerDefeated() {
    // isDefeated is set first so refreshes during the drop return early; the slot falls to y -250
    // over 1 s and is then disabled.
    isDefeated = true;
    RectTransform rect = go.GetComponent<RectTransform>();
    rect.DOAnchorPos(new Vector2(rect.anchoredPosition.x, -250), 1f, false).OnComplete(() => { go.SetActive(false); });
  }

  //********
  //Info Cycle
  //********

  public void UpdateDisplayedInfo() {
    // Cross-fades the info row. When showInfoPercent is false, units fade out while sliding to y
    // -50, and percent is made transparent, placed at y 0, then fades in while sliding to y -22.5;
    // the other branch mirrors this.
    if (player == null) {
      return;
    }
    RectTransform percentRect = (txtPercentage.transform.parent as RectTransform);
    RectTransform unitsRect = (txtUnits.transform.parent as RectTransform);

    
    if (!showInfoPercent) {
      foreach(Graphic graphic in unitsRect.GetComponentsInChildren<Graphic>()) {
        // Forced fully opaque first, so the fade-out starts from visible even if an earlier cycle
        // left it transparent.
        graphic.color = new Color(player.color.r, player.color.g, player.color.b, 1);
      }
      //Move Old Content
      foreach(Graphic graphic in unitsRect.GetComponentsInChildren<Graphic>()) {
        graphic.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration)
          .SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
      }
        unitsRect.DOAnchorPos(new Vector2(unitsRect.anchoredPosition.x, -50), Data.ani.castPlayerInfoOldCycle.duration)
        .SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

      //Move new Content
      foreach (Graphic graphic in percentRect.GetComponentsInChildren<Graphic>()) {
        graphic.color = new Color(player.color.r, player.color.g, player.color.b, 0);
      }
      // Starting at y 0 makes the new row slide down 22.5 units into place.
      percentRect.anchoredPosition = new Vector2(percentRect.anchoredPosition.x, 0);
      foreach (Graphic graphic in percentRect.GetComponentsInChildren<Graphic>()) {
        graphic.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration)
          .SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
      }
      percentRect.DOAnchorPos(new Vector2(percentRect.anchoredPosition.x, -22.5f), Data.ani.castPlayerInfoNewCycle.duration)
        .SetCurve(Data.ani.castPlayerInfoNewCycle, "y");
    } else { //Switch back to units over percentage
      foreach (Graphic graphic in percentRect.GetComponentsInChildren<Graphic>()) {
        graphic.color = new Color(player.color.r, player.color.g, player.color.b, 1);
      }
      //Move Old Content
      foreach (Graphic graphic in percentRect.GetComponentsInChildren<Graphic>()) {
        graphic.DOFade(0, Data.ani.castPlayerInfoOldCycle.duration)
          .SetCurve(Data.ani.castPlayerInfoOldCycle, "alpha");
      }
      percentRect.DOAnchorPos(new Vector2(percentRect.anchoredPosition.x, -50), Data.ani.castPlayerInfoOldCycle.duration)
        .SetCurve(Data.ani.castPlayerInfoOldCycle, "y");

      //Move new Content
      foreach (Graphic graphic in unitsRect.GetComponentsInChildren<Graphic>()) {
        graphic.color = new Color(player.color.r, player.color.g, player.color.b, 0);
      }
      unitsRect.anchoredPosition = new Vector2(unitsRect.anchoredPosition.x, 0);
      foreach (Graphic graphic in unitsRect.GetComponentsInChildren<Graphic>()) {
        graphic.DOFade(1, Data.ani.castPlayerInfoNewCycle.duration)
          .SetCurve(Data.ani.castPlayerInfoNewCycle, "alpha");
      }
      unitsRect.DOAnchorPos(new Vector2(unitsRect.anchoredPosition.x, -22.5f), Data.ani.castPlayerInfoNewCycle.duration)
        .SetCurve(Data.ani.castPlayerInfoNewCycle, "y");
    }

    
  }

  //********
  //Animation
  //********

  private void BlinkLightOff() {
    // Each fade's completion starts the opposite fade, so the highlight loops from 1 to 0 to 1,
    // one second per cycle, with no stored tween.
    lightOnHighlight.DOFade(0f, lightBlinkTime).OnComplete(() => { BlinkLightOn(); } );
  }

  private void BlinkLightOn() {
    lightOnHighlight.DOFade(1f, lightBlinkTime).OnComplete(() => { BlinkLightOff(); });
  }

  //********
  //Popup
  //********

  public void ShowPopup(string message) {
    // Shows the message in a bubble on the visible half: it scales in, floats up 50 units and
    // fades, then hides itself. Clearing old popup tweens first also makes popupTweeners non-null
    // for the Adds below.
    KillPopupTweeners();
    
    // The inactive bubble is the default target and is swapped for the active one when this player
    // is active.
    cgInactivePopup.gameObject.SetActive(true);
    RectTransform target = cgInactivePopup.GetComponent<RectTransform>();
    if (isActive) {
      cgInactivePopup.gameObject.SetActive(false);
      cgActivePopup.gameObject.SetActive(true);
      target = cgActivePopup.GetComponent<RectTransform>();
      target.anchoredPosition = activePopupRestPos;
      txtActivePopup.text = message;
      cgActivePopup.alpha = 1;
      popupTweeners.Add(cgActivePopup.DOFade(0, Data.ani.cast_popupAlert_out.duration)
      .SetCurve(Data.ani.cast_popupAlert_out, "alpha"));
    } else {
      target.anchoredPosition = inactivePopupRestPos;
      txtInactivePopup.text = message;
      cgInactivePopup.alpha = 1;
      popupTweeners.Add(cgInactivePopup.DOFade(0, Data.ani.cast_popupAlert_out.duration)
        .SetCurve(Data.ani.cast_popupAlert_out, "alpha"));
    }
    target.localScale = new Vector3(0, 0, 1);

    popupTweeners.Add(target.DOScaleX(1, Data.ani.cast_popupAlert_in.duration)
      .SetCurve(Data.ani.cast_popupAlert_in, "scaleX"));
    popupTweeners.Add(target.DOScaleY(1, Data.ani.cast_popupAlert_in.duration)
      .SetCurve(Data.ani.cast_popupAlert_in, "scaleY"));

    // Drifts 50 units above the rest position; on completion the bubble is disabled.
    popupTweeners.Add(target.DOAnchorPos(target.anchoredPosition + new Vector2(0, 50), Data.ani.cast_popupAlert_out.duration)
      .SetCurve(Data.ani.cast_popupAlert_out, "y")
      .OnComplete(() => { target.gameObject.SetActive(false); }));
  }

  /// <summary>
  /// Kill(true) completes each tween, so pending OnComplete callbacks run and hide the bubble; both
  /// alphas are then reset to 0. The first call only creates the list.
  /// </summary>
  private void KillPopupTweeners() {
    if(popupTweeners == null) {
      cgActivePopup.alpha = 0;
      cgInactivePopup.alpha = 0;
      popupTweeners = new List<Tweener>();
      return;
    }
    foreach (Tweener twn in popupTweeners) {
      if (twn != null) twn.Kill(true);
    }
    cgActivePopup.alpha = 0;
    cgInactivePopup.alpha = 0;
    popupTweeners = new List<Tweener>();
  }
  List<Tweener> popupTweeners;

  //********
  //Emoji
  //********

  private int lastEmojiIndex = -1;

  public void ShowEmoji(int emojiIndex) {
    // Ignored while an emoji is showing; the flag clears when the float-out finishes or
    // KillEmojiTweeners runs.
    if (emojiShowing) return;
    KillEmojiTweeners();
    lastEmojiIndex = emojiIndex;
    Image img;
    if (isActive) {
      img = emojiActive;
    } else {
      img = emojiInactive;
    }
    // The sprite is looked up by name, so index 3 loads "game_smiley_icon_3".
    img.sprite = Assets.Get<Sprite>("game_smiley_icon_" + emojiIndex);

    // Defaults to the active group and switches to the inactive one when needed; it is reset to
    // its rest position so repeated emojis start from the same spot.
    RectTransform bg = cgActiveEmoji.GetComponent<RectTransform>();
    bg.anchoredPosition = activeEmojiRestPos;
    CanvasGroup cg = cgActiveEmoji;
    if (!isActive) {
      bg = cgInactiveEmoji.GetComponent<RectTransform>();
      bg.anchoredPosition = inactiveEmojiRestPos;
      cg = cgInactiveEmoji;
    }
    bg.gameObject.SetActive(true);
    cg.alpha = 1;

    bg.localScale = new Vector3(0, 0, 1);

    emojiShowing = true;

    emojiTweens.Add(bg.DOScaleX(1, Data.ani.cast_popupAlert_in.duration)
      .SetCurve(Data.ani.cast_popupAlert_in, "scaleX"));
    emojiTweens.Add(bg.DOScaleY(1, Data.ani.cast_popupAlert_in.duration)
      .SetCurve(Data.ani.cast_popupAlert_in, "scaleY"));

    // Fade and rise are delayed 2.5 s so the emoji stays readable, while the scale-in runs at
    // once.
    emojiTweens.Add(cg.DOFade(0, Data.ani.cast_popupAlert_out.duration)
      .SetCurve(Data.ani.cast_popupAlert_out, "alpha").SetDelay(2.5f));

    emojiTweens.Add(bg.DOAnchorPos(bg.anchoredPosition + new Vector2(0, 50), Data.ani.cast_popupAlert_out.duration)
      .SetCurve(Data.ani.cast_popupAlert_out, "y").SetDelay(2.5f)
      .OnComplete(() => { bg.gameObject.SetActive(false);
        emojiShowing = false; } ));

    

  }

  /// <summary>
  /// Kill(true) completes each tween, running the callback that hides the group; emojiShowing and
  /// both alphas are then reset so the next ShowEmoji proceeds. The first call only creates the
  /// list.
  /// </summary>
  private void KillEmojiTweeners() {
    if(emojiTweens == null) {
      cgActiveEmoji.alpha = 0;
      cgInactiveEmoji.alpha = 0;
      emojiTweens = new List<Tweener>();
      return;
    }
    foreach (Tweener twn in emojiTweens) {
      if (twn != null) twn.Kill(true);
    }
    emojiShowing = false;
    cgActiveEmoji.alpha = 0;
    cgInactiveEmoji.alpha = 0;
    emojiTweens = new List<Tweener>();
  }
  List<Tweener> emojiTweens;
  /// <summary>
  /// Gate for ShowEmoji: set when an emoji starts, cleared when it finishes or is killed.
  /// </summary>
  bool emojiShowing = false;
}
