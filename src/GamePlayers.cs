/*
 * Drives the in-game players tray, which shows one card per player slot. Each card has a front, a
 * smileys side and an alliance side. The cards are built once in Init from a template and redrawn
 * from GameManager.players whenever the tray opens or the state changes. GetPlayerAtCardIndex maps
 * card i to GameManager.players[i], and the per-card arrays for alliances, ignores, requests and
 * attack cooldowns use the same index and are reallocated in Enter. Button callbacks wired in
 * SetupCard and the public On... handlers for incoming network messages both change that state and
 * end in UpdateAllianceButtons. Flip runs a coroutine that rotates a card and swaps its active
 * side halfway through.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GamePlayers : BaseModule
{
    /// <summary>
    /// The three sub-objects of a card. playerSides and playerSideCurrent are keyed on these
    /// values, and IFlipAnimation walks them to find the side that is neither leaving nor arriving.
    /// </summary>
    public enum eSide { front, smileys, alliance };

    ScrollRect scrollRect;
    RectTransform scrollContent;
    /// <summary>
    /// One root object per slot, sized to PLAYERS_MAX. OnUpdateState deactivates slots beyond the
    /// current player count, but they stay in the hierarchy.
    /// </summary>
    GameObject[] goPlayers = new GameObject[GameManager.PLAYERS_MAX];

    /// <summary>
    /// Per card, maps each side to its child object (sideFront, sideAlliance or sideSmileys).
    /// SetupCard fills it, and SetSideVisible and Flip read from it.
    /// </summary>
    Dictionary<eSide, GameObject>[] playerSides = new Dictionary<eSide, GameObject>[GameManager.PLAYERS_MAX];
    /// <summary>
    /// The side each card currently shows. IFlipAnimation writes the new side only when the
    /// animation ends, so a Flip issued during a running flip still compares against the old side.
    /// </summary>
    eSide[] playerSideCurrent = new eSide[GameManager.PLAYERS_MAX];

    public CharacterAnimation[] characterAnimations = new CharacterAnimation[GameManager.PLAYERS_MAX];
    AvatarRing[] avatars = new AvatarRing[GameManager.PLAYERS_MAX];

    GameObject[] frontFlipButtons = new GameObject[GameManager.PLAYERS_MAX];
    HoverButton[] frontcardSelectButtons = new HoverButton[GameManager.PLAYERS_MAX];

    GameObject[] allianceRequestPanels = new GameObject[GameManager.PLAYERS_MAX];
    GameObject[] allianceFlags= new GameObject[GameManager.PLAYERS_MAX];
    /// <summary>
    /// The running flag-scale tween for each card, kept so ToggleAllianceFlag can complete it
    /// before starting another one.
    /// </summary>
    Tween[] allianceFlagTweens = new Tween[GameManager.PLAYERS_MAX];
    DepressButtonAlliance[] allianceButtons = new DepressButtonAlliance[GameManager.PLAYERS_MAX];
    CanvasGroup[] allianceBGs = new CanvasGroup[GameManager.PLAYERS_MAX];
    SlideToggle[] ignoreToggles = new SlideToggle[GameManager.PLAYERS_MAX];
    /// <summary>
    /// Indexed [card][button]. Each card holds PLAYERS_MAX - 2 attack buttons, because a card's
    /// request can target anyone except the card's own player and the device player.
    /// </summary>
    List<GameObject[]> attackButtons = new List<GameObject[]>();

    Vector2 requestPanelInitialPosition;

    /// <summary>
    /// Time of the last emoji broadcast. Together with the 15 second cooldown it limits
    /// NetworkRisk.ShowEmoji calls; local emoji changes are not limited.
    /// </summary>
    float emojiNotificationTime;
    float emojiNotificationCooldown = 15f;

    /// <summary>
    /// Seconds each card must wait between attack requests. Enter backdates attackRequestTimes by
    /// this amount, so the first request goes through at once.
    /// </summary>
    const float attackRequestCooldown = 60f;
    /// <summary>
    /// These per-card arrays share the cards' indexing and are reallocated in Enter, so each entry
    /// into the module starts with no alliances, requests, ignores or denials. allianceExists and
    /// ignoredPlayers hold the device player's own choices. ignoredBy records that the card's
    /// player has ignored the device player.
    /// </summary>
    public bool[] allianceExists;
    public bool[] ignoredPlayers;
    private bool[] pendingRequests;
    private bool[] requestSent;
    private bool[] ignoredBy;
    /// <summary>
    /// Counts rejections of this card's requests. Reaching 2 offers to block the sender and resets
    /// the count to 0.
    /// </summary>
    private int[] requestDenials;
    /// <summary>
    /// The card index whose block popup is open, read back by OnCloseBlockPlayerMessage when the
    /// popup closes.
    /// </summary>
    private int idxSpammer;
    private float[] attackRequestTimes;

    #region INIT
    public override void Init()
    {
        // Init builds every card once. Card 0 is the template object itself, and the other cards
        // are clones reparented under the template's parent. The first loop gathers component
        // references; the second loop wires the sides only after all cards exist, leaving each
        // card on its front.
        scrollRect = go.GetComponent<ScrollRect>();
        scrollContent = Get<RectTransform>(go, "scrollContent");

        GameObject goTemplate = Get<Transform>(go, "scrollContent/player0").gameObject;
        requestPanelInitialPosition = Get<RectTransform>(goTemplate, "sideFront/allianceRequest").anchoredPosition;

        //Close
        HoverButton btn;
        // The close button opts out of auto scrolling and uses its own Image as the hover
        // highlight.
        btn = Get<HoverButton>(go, "btnClose");
        btn.hover.canTriggerAutoscroll = false;
        btn.hover.selectedGraphic = btn.GetComponent<Image>();
        btn.onClick.AddListener(() =>
        {
            Data.audio.sfx_UiRedCloseButton.Play();
            CloseTray();
        });

        // CREATE CARDS
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            // Player Trays
            GameObject goRef;
            if (i == 0)
                goRef = goTemplate;
            else
                goRef = Object.Instantiate(goTemplate, goTemplate.transform.position, Quaternion.identity);

            goRef.transform.SetParent(goTemplate.transform.parent);
            goRef.transform.localScale = Vector3.one; // Bug fix
            // Cards sit 338 units apart in local x. For example, i = 2 places the card 676 units
            // to the right of the template.
            goRef.transform.localPosition = goTemplate.transform.localPosition + Vector3.right * i * 338;

            goPlayers[i] = goRef;

            frontFlipButtons[i] = Get<Transform>(goPlayers[i], "sideFront/btnFlip").gameObject;
            // Placing the flip button right after bkgName in sibling order draws it above the name
            // background. ToggleRequestBG moves it while a request panel is open and restores this
            // order when the panel closes.
            frontFlipButtons[i].transform.SetSiblingIndex(Get<Transform>(goPlayers[i], "sideFront/bkgName").GetSiblingIndex() + 1);

            frontcardSelectButtons[i] = Get<HoverButton>(goPlayers[i], "sideFront/InvisibleSelect");

            allianceRequestPanels[i] = Get<Transform>(goPlayers[i], "sideFront/allianceRequest").gameObject;
            allianceFlags[i] = Get<Transform>(goPlayers[i], "sideFront/imgAllianceFlag").gameObject;

            allianceButtons[i] = Get<DepressButtonAlliance>(goPlayers[i], "sideAlliance/btnAlliance");
            allianceBGs[i] = Get<CanvasGroup>(goPlayers[i], "sideFront/bkgAllyRequest");

            ignoreToggles[i] = Get<SlideToggle>(goPlayers[i], "sideAlliance/toggleIgnore");

            // Adds one row of attack buttons per card, so attackButtons[i] lines up with card i.
            attackButtons.Add(new GameObject[GameManager.PLAYERS_MAX - 2]);
            for (int j = 0; j < GameManager.PLAYERS_MAX - 2; j++)
                attackButtons[i][j] = Get<Transform>(goPlayers[i], "sideAlliance/btnAttack" + j).gameObject;

            // The invisible select button gets no glow, rotation or scale change on hover.
            frontcardSelectButtons[i].hover.isGlowEffect = false;
            frontcardSelectButtons[i].hover.isRotateEffect = false;
            frontcardSelectButtons[i].hover.scaleHover = 1f;
            frontcardSelectButtons[i].hover.scalePulse = 0;


            // On tvOS and standalone, every HoverButton and HoverToggle under the card, including
            // inactive ones, lights the shared bkgGlow image when hovered. On other platforms that
            // image is switched off.
            if (Platform.isTvOS || Platform.isStandalone)
            {
                var graphic = Get<Image>(goRef, "bkgGlow");
                foreach (var selectable in goRef.GetComponentsInChildren<Selectable>(true))
                {
                    var btn_ = selectable as HoverButton;
                    if (btn_ != null)
                    {
                        btn_.hover.extraGlowGraphic = graphic;
                        btn_.hover.isGlowEffect = true;
                    }
                    var toggle = selectable as HoverToggle;
                    if (toggle != null)
                    {
                        toggle.hover.extraGlowGraphic = graphic;
                        toggle.hover.isGlowEffect = true;
                    }
                }
            }
            else
            {
                Get<Transform>(goRef, "bkgGlow").gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            // The sides must be registered before the avatar lookup below, because that lookup
            // goes through playerSides.
            playerSides[i] = new Dictionary<eSide, GameObject>();
            SetupCard(i, eSide.front, goPlayers[i].transform.Find("sideFront").gameObject);
            SetupCard(i, eSide.alliance, goPlayers[i].transform.Find("sideAlliance").gameObject);
            SetupCard(i, eSide.smileys, goPlayers[i].transform.Find("sideSmileys").gameObject);
            playerSideCurrent[i] = eSide.front;

            avatars[i] = playerSides[i][eSide.front].GetComponentInChildren<AvatarRing>();
            characterAnimations[i] = avatars[i].Animation();
        }

    }

    // REFACTIRING CARD WITH 3 DISTINCT SIDE OBJECT CONTAINER
    void SetupCard(int idxCard, eSide side, GameObject go)
    {
        // Zeroing anchoredPosition stacks the three sides on one spot, so a flip can swap them in
        // place. Every side's flip button calls OnClickFlip for this card. The alliance side also
        // wires the alliance button, the ignore toggle and the attack buttons; the smileys side
        // wires eight smiley buttons; the front wires the accept and reject buttons of the request
        // panel.
        RectTransform rt = (RectTransform)go.transform;
        rt.anchoredPosition = Vector2.zero;
        Get<Button>(go, "btnFlip").onClick.AddListener(() => { OnClickFlip(idxCard); });
        if (side == eSide.alliance)
        {
            Get<Button>(go, "btnAlliance").onClick.AddListener(() => { OnClickAlliance(idxCard); });
            Get<Toggle>(go, "toggleIgnore").onValueChanged.AddListener((bool ignore) => { OnIgnoreSettingsChanged(idxCard, ignore); });
            // ATTACK BTNS
            for (int i = 0; i < GameManager.PLAYERS_MAX - 2; i++)
            {
                // Copying the loop counter gives each lambda its own value. Capturing i directly
                // would make every button report the value i holds after the loop, PLAYERS_MAX -
                // 2.
                var idxBtn = i;
                Get<Button>(go, "btnAttack" + idxBtn).onClick.AddListener(() => { OnClickLetsAttack(idxCard, idxBtn); });
            }
        }
        else if (side == eSide.smileys)
        {
            // SetSmileyListener is a separate method so that each listener captures its own idx
            // parameter rather than the shared loop variable.
            for (int i = 0; i < 8; i++)
                SetSmileyListener(Get<Button>(go, "grid/btnSmiley" + i), i);
        }
        else if (side == eSide.front)
        {
            Get<Button>(go, "allianceRequest/panel/btnAccept").onClick.AddListener(() => { OnClickAcceptAlliance(idxCard); });
            Get<Button>(go, "allianceRequest/panel/btnReject").onClick.AddListener(() => { OnClickRejectAlliance(idxCard); });
        }

        // Dictionary.Add throws on a duplicate key, so SetupCard must run only once per side of
        // each card.
        playerSides[idxCard].Add(side, go);

        // Only the front side starts active.
        if (side != eSide.front)
            SetSideVisible(idxCard, side, false);
        else
            SetSideVisible(idxCard, side, true);
    }

    void SetSmileyListener(Button btn, int idx)
    {
        btn.onClick.AddListener(() => { OnClickSmiley(idx); });
    }

    #endregion

    #region EVENTS
    // --------------------------------------------------
    // EVENTS
    // --------------------------------------------------
    public override void Enter()
    {
        // Reset UI
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            // Clears per-match visuals for every slot. Alliance buttons are reset, request panels
            // and backgrounds are hidden, flags are tinted with the device player's colour and
            // then hidden, and ignore toggles are turned off.
            Get<DepressButtonAlliance>(goPlayers[i], "sideAlliance/btnAlliance").Reset();
            allianceRequestPanels[i].gameObject.SetActive(false);
            allianceFlags[i].SetActive(true);
            // The flag is active while it is tinted and is hidden again right after, ready for
            // ToggleAllianceFlag to drop it in.
            Config.SetSpriteColor(allianceFlags[i].GetComponent<Image>(), (int)GameManager.game.devicePlayer.idxColor);
            Config.SetSpriteColor(Get<Image>(allianceFlags[i], "imgShake"), (int)GameManager.game.devicePlayer.idxColor);
            allianceFlags[i].SetActive(false);

            allianceBGs[i].gameObject.SetActive(false);
            // Alliance buttons are set up only for slots that have a player, because
            // GetPlayerAtCardIndex indexes GameManager.players directly.
            if(i < GameManager.players.Length)
                allianceButtons[i].SetupPlayer(GetPlayerAtCardIndex(i));

            ignoreToggles[i].isOn = false;
        }

        // Clears every player's emoji. The value -1 means none and makes SetPlayer hide the smiley
        // images.
        foreach (var player in GameManager.players)
            player.idxSmiley = -1;

        allianceExists = new bool[GameManager.PLAYERS_MAX];
        requestSent = new bool[GameManager.PLAYERS_MAX];
        ignoredPlayers = new bool[GameManager.PLAYERS_MAX];
        ignoredBy = new bool[GameManager.PLAYERS_MAX];
        requestDenials = new int[GameManager.PLAYERS_MAX];
        pendingRequests = new bool[GameManager.PLAYERS_MAX];
        attackRequestTimes = new float[GameManager.PLAYERS_MAX];

        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            // Backdating by the cooldown makes Time.time - attackRequestTimes[i] equal 60 at once,
            // which passes the < 60 check in OnClickLetsAttack.
            attackRequestTimes[i] = Time.time - attackRequestCooldown;
        }

        // The same backdating applies to emojis. Time.time < emojiNotificationTime + 15 is false
        // immediately, so the first emoji is broadcast.
        emojiNotificationTime = Time.time - emojiNotificationCooldown;
    }

    public override void Exit()
    {
        base.Exit();

        // Snaps every card back to its front side and zeroes the rotation of all three sides, so
        // the next entry starts from the layout Init left.
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            SetSideVisible(i, eSide.front, true);
            SetSideVisible(i, eSide.smileys, false);
            SetSideVisible(i, eSide.alliance, false);
            playerSides[i][eSide.front].transform.localEulerAngles = Vector3.zero;
            playerSides[i][eSide.smileys].transform.localEulerAngles = Vector3.zero;
            playerSides[i][eSide.alliance].transform.localEulerAngles = Vector3.zero;

            playerSideCurrent[i] = eSide.front;
        }
    }

    public void ResetScrollRect()
    {
        // Stops any fling and returns the content to its start position.
        scrollRect.velocity = Vector2.zero;
        scrollContent.anchoredPosition = Vector2.zero;
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray();

        // Opening the tray closes the units tray if it is optional, refreshes every card, clears
        // the action screen, shows the title and rewinds the scroll view.
        UIManager.game.units.CloseIfOptional();

        OnUpdateState();

        UIManager.game.action.ClearScreen();
        UIManager.overlay.title.Open(true, Data.copy.ui_game_players_title);

        ResetScrollRect();

        Data.audio.sfx_GamePlayerTrayAppear.Play();

        // On tvOS and standalone, the tray scrolls automatically only with more than four players.
        // With four or fewer players, the auto-scroll target is cleared.
        if (Platform.isTvOS || Platform.isStandalone)
        {
            if(GameManager.players.Length <= 4)
                UIManager.game.hoverManager.AddAutoScroll(null);
            else
                UIManager.game.hoverManager.AddAutoScroll(scrollRect);
        }
    }

    public override void OnCloseTray()
    {
        // The auto-scroll target is cleared before the base close runs.
        UIManager.game.hoverManager.AddAutoScroll(null);

        base.OnCloseTray();

        UIManager.overlay.title.Close();

        // Hidden slots are skipped. Active cards showing another side flip back to the front with
        // no delay and no focus change.
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            if (goPlayers[i].activeSelf)
            {
                if (playerSideCurrent[i] != eSide.front)
                    Flip(i, eSide.front, 0f, false);
            }
        }

        Data.audio.sfx_GamePlayerTrayDisappear.Play();
    }

    public void OnUpdateState()
    {
        // Nothing is refreshed while the game has no player set or while the tray object is
        // inactive. OnOpenTray calls this method again when the tray opens.
        if (GameManager.game.player == null) return;

        if (!go.activeSelf) return;

        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            // Slots beyond the player count are hidden, and each filled slot is redrawn by
            // SetPlayer.
            if (i < GameManager.players.Length)
            {
                goPlayers[i].SetActive(true);
                SetPlayer(i, GetPlayerAtCardIndex(i));
                // In network games this block overrides the flip setting SetPlayer just made.
                // Flipping is turned off for AI players, offline players and players who ignore
                // the device player. It is also off for any other player when either that player
                // or the device player is spectating. When flipping is off, the invisible select
                // button is enabled instead.
                if (NetworkRisk.isNetGame)
                {
                    var player = GetPlayerAtCardIndex(i);
                    if (player.isAi || !player.isOnline || ignoredBy[i] ||
                        ((player.isSpectator && player != GameManager.game.devicePlayer) ||
                        (GameManager.game.devicePlayer.isSpectator && player != GameManager.game.devicePlayer)))
                    {
                        frontFlipButtons[i].SetActive(false);
                        frontcardSelectButtons[i].enabled = true;
                    }
                    else
                    {
                        frontFlipButtons[i].SetActive(true);
                        frontcardSelectButtons[i].enabled = false;
                    }
                }
            }
            else
            {
                goPlayers[i].SetActive(false);
            }
        }
    }

    // --------------------------------------------------

    void SetPlayer(int idxCard, Player player)
    {
        // Redraws every side of one card from the player's current data: the raised highlight,
        // flip availability, texts, colours, emoji, AI badge, attack buttons and avatar.
        if (idxCard < GameManager.PLAYERS_MAX)
        {
            GameObject cardContainer = goPlayers[idxCard];

            if (cardContainer == null)
                Debug.Log("cardContainer is not null");

            Transform[] transforms = { cardContainer.transform.Find("sideFront"), cardContainer.transform.Find("sideAlliance"), cardContainer.transform.Find("sideSmileys") };
            foreach (var side in transforms)
            {
                if (side != null)
                {
                    // highlight card in hand
                    if (player == GameManager.game.player)
                    {
                        // The card of GameManager.game.player rises 42 units, and the other cards
                        // return to 0. The y checks stop a card that is already in place from
                        // restarting its tween on each refresh.
                        if (side.localPosition.y <= 0)
                            side.DOLocalMove(Vector3.up * 42, Data.ani.playerTrayCardFocusIn.duration).SetCurve(Data.ani.playerTrayCardFocusIn, "y");
                    }
                    else
                    {
                        if (side.localPosition.y > 0)
                            side.DOLocalMove(Vector3.zero, Data.ani.playerTrayCardFocusOut.duration).SetCurve(Data.ani.playerTrayCardFocusOut, "y");
                    }
                }
            }

            // Outside network games the flip button is hidden. In network games OnUpdateState
            // recomputes this right after SetPlayer returns.
            if (NetworkRisk.isNetGame && player.isAi)
            {
                frontFlipButtons[idxCard].SetActive(true);
                frontcardSelectButtons[idxCard].enabled = false;
            }
            else
            {
                frontFlipButtons[idxCard].SetActive(false);
                frontcardSelectButtons[idxCard].enabled = true;
            }

            // player is disconected and has no cards to flip to
            if (player.isAi || player.isConnectionLost)
            {
                // AI and disconnected players are forced back to the front instantly.
                if (playerSideCurrent[idxCard] != eSide.front)
                    Flip(idxCard, eSide.front, 0f, false);
            }

            var playerTotalUnits = GetPlayerTotalUnits(player);
            var playerCountriesOwnedPercent = GetPlayerCountriesOwnershipPercent(player);

            // Main
            var textObjects = Get<Transform>(cardContainer, "sideFront").GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (var t in textObjects)
            {
                // Labels under imgCards and the ally text keep their style. The territories and
                // troops captions take the player's outline colour as their text colour, and every
                // other label gets a 0.5 outline in that colour.
                if (t.transform.parent.name != "imgCards" && t.gameObject.name != "txtAllyText")
                {
                    if (t.gameObject.name == "txtTerritories" ||
                        t.gameObject.name == "txtTroops")
                        t.SetFontColor(UiColors.GetFontOutlineColor((int)player.idxColor));
                    else
                        t.SetFontOutline(0.5f, UiColors.GetFontOutlineColor((int)player.idxColor));
                }
            }

            Get<TextMeshProUGUI>(cardContainer, "sideFront/bkgName/txtName").text = player.name;
            Get<TextMeshProUGUI>(cardContainer, "sideFront/ownership/txtTerritories").text = Data.copy.ui_game_pause_territories.copy;
            // In rapidPercentage mode the player's stored percentage is shown. Otherwise the card
            // shows owned countries over total countries, for example 12/42.
            if (GameManager.gameMode == GameManager.eGameMode.rapidPercentage)
                Get<TextMeshProUGUI>(cardContainer, "sideFront/ownership/txtOwnership").text = player.countriesOwnPercentage + "%";
            else
                Get<TextMeshProUGUI>(cardContainer, "sideFront/ownership/txtOwnership").text = GetPlayerCountriesOwnershipCount(player) + "/" + PackManager.map.countries.Length;
            Get<TextMeshProUGUI>(cardContainer, "sideFront/units/txtTroops").text = Data.copy.ui_game_pause_troops.copy;
            Get<TextMeshProUGUI>(cardContainer, "sideFront/units/txtUnits").text = playerTotalUnits.ToString();
            Get<TextMeshProUGUI>(cardContainer, "sideFront/imgCards/txt").text = player.cards.Count.ToString();

            if (player.isAi)
            {
                // AI cards show a robot rank, using the AI difficulty as an index into the copy
                // list. Human cards map rank and the adult flag to a rating name.
                Get<TextMeshProUGUI>(cardContainer, "sideFront/bkgRank/txtRank").text = Data.copy.ui_game_rankNamesRobots.ToArray()[(int)player.ai.difficulty];
            }
            else
            {
                Get<TextMeshProUGUI>(cardContainer, "sideFront/bkgRank/txtRank").text = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult).GetCopy();
            }

            // In HSB space, saturation rises by 1.0 and brightness drops by 0.5, then 0.4 is taken
            // off alpha, so an opaque colour ends at alpha 0.6. The result tints the four gradient
            // pieces of the request background.
            var color_ = GetHSB(player.color, 100, -50) - new Color(0, 0, 0, 0.4f);
            for (int k = 1; k < 5; k++)
                Get<Image>(cardContainer, "sideFront/bkgAllyRequest/bkgGradientBase_" + k).color = color_;

            // Each side's bkg children are tinted by name. bkgGradientBase is the card colour
            // lerped 85% toward white, so a channel of 0.2 becomes 0.88. bkgBorder takes the
            // colour as it is, and bkgGradient and bkgLabel take it at half alpha.
            string[] sidesArray = { "sideFront/bkg", "sideSmileys/bkg", "sideAlliance/bkg" };
            foreach (var side in sidesArray)
            {
                var trans = Get<Transform>(cardContainer, side);
                foreach (Transform t in trans)
                {
                    var imgComp = t.GetComponent<Image>();
                    if (imgComp != null)
                    {
                        var transName = t.name;
                        var playerColor_ = Config.colorsCards_Main[player.idxColor];
                        if (transName.Equals("bkgGradientBase"))
                        {
                            imgComp.color = Color.Lerp(playerColor_, Color.white, 0.85f);
                        }
                        else if (transName.Equals("bkgBorder"))
                        {
                            imgComp.color = playerColor_;
                        }
                        else if (transName.Equals("bkgGradient") || t.name.Equals("bkgLabel"))
                        {
                            imgComp.color = new Color(playerColor_.r, playerColor_.g, playerColor_.b, 0.5f);
                        }
                    }
                }
            }

            Get<Image>(cardContainer, "sideFront/bkgRank").sprite = Assets.Get<Sprite>("card_ranking_" + player.idxColor);
            Config.SetSpriteColor(Get<Image>(cardContainer, "sideFront/bkgName"), player.idxColor);
            Config.SetSpriteColor(Get<Image>(cardContainer, "sideFront/units/troop"), player.idxColor);

            // Smileys
            var transs = Get<Transform>(cardContainer, "sideSmileys/bkg");
            // On the smileys side, the child named BkgBorder (capital B) and every child whose
            // name starts with bkg_TintCorner take the plain card colour. The earlier pass matched
            // only bkgBorder in lower case.
            foreach (Transform t in transs)
            {
                var imgComp = t.GetComponent<Image>();
                if (imgComp != null)
                {
                    if (t.name.Equals("BkgBorder"))
                    {
                        imgComp.color = Config.colorsCards_Main[player.idxColor];
                    }

                }
            }

            var trans2 = Get<Transform>(cardContainer, "sideSmileys/bkg");
            foreach (Transform t in trans2)
            {
                var imgComp = t.GetComponent<Image>();
                if (imgComp != null)
                    if (t.name.StartsWith("bkg_TintCorner"))
                    {
                        imgComp.color = Config.colorsCards_Main[player.idxColor];
                    }
            }

            // An idxSmiley of -1 hides both emoji images. Any other value shows the
            // game_smiley_icon sprite with that index on both the front and smileys sides.
            if (player.idxSmiley == -1)
            {
                Get<Image>(cardContainer, "sideFront/imgSmiley").gameObject.SetActive(false);
                Get<Image>(cardContainer, "sideSmileys/imgSmiley").gameObject.SetActive(false);
            }
            else
            {
                Get<Image>(cardContainer, "sideFront/imgSmiley").gameObject.SetActive(true);
                Get<Image>(cardContainer, "sideFront/imgSmiley").sprite = Assets.Get<Sprite>("game_smiley_icon_" + player.idxSmiley);
                Get<Image>(cardContainer, "sideSmileys/imgSmiley").gameObject.SetActive(true);
                Get<Image>(cardContainer, "sideSmileys/imgSmiley").sprite = Assets.Get<Sprite>("game_smiley_icon_" + player.idxSmiley);
            }

            // The AI panel shows only for AI players and is tinted with their colour.
            Get<Image>(cardContainer, "sideFront/shouldersRing/aiPanel").gameObject.SetActive(player.isAi);
            if (player.isAi)
            {
                Config.SetSpriteColor(Get<Image>(cardContainer, "sideFront/shouldersRing/aiPanel"), (int)player.idxColor);
            }

            // ALLIANCE
            const int maxButtons = GameManager.PLAYERS_MAX - 2;
            // Each card shows one attack button per player other than the card's player and the
            // device player. For example, with 5 players, 3 of the PLAYERS_MAX - 2 buttons show.
            int visibleButtons = GameManager.players.Length - 2;

            for (int i = 0; i < maxButtons; i++)
            {
                var button = Get<Image>(cardContainer, "sideAlliance/btnAttack" + i);

                if (i < visibleButtons)
                {
                    button.gameObject.SetActive(true);
                    // Button i targets the i-th such player in GameManager.players order, which is
                    // the same player OnClickLetsAttack sends for that button.
                    Player buttonPlayer = GetPlayerLetsAttackAt(idxCard, i);
                    Config.SetSpriteColor(Get<Image>(cardContainer, "sideAlliance/btnAttack" + i + "/button"), buttonPlayer.idxColor);
                    RawImage avatar = Get<RawImage>(cardContainer, "sideAlliance/btnAttack" + i + "/button/mask/avatar");

                    // Set avatars
                    if (buttonPlayer.avatarIdx > -1)
                    {
                        // A non-negative avatarIdx picks a built-in avatar. Otherwise the texture
                        // is fetched from avatarUrl and assigned in a callback.
                        avatar.texture = Data.avatars[buttonPlayer.avatarIdx].GetThumbnail();
                    }
                    else
                    {
                        Assets.GetAvatarTexture(buttonPlayer.avatarUrl, (tex) => avatar.texture = tex);
                    }
                    // If no texture is set at this point, the missing-avatar image is shown. A URL
                    // fetch that finishes later replaces it through its callback.
                    if (avatar.texture == null) avatar.texture = Assets.Get<Texture2D>("AvatarMissing");
                    // All attack buttons of a card that the device player ignores stay hidden.
                    button.gameObject.SetActive( !ignoredPlayers[idxCard]);
                }
                else
                {
                    button.gameObject.SetActive(false);
                }

            }

            // AVATARS
            if (player.avatarIdx > -1)
            {
                // The card's own avatar follows the same rule: a built-in index when there is one,
                // otherwise an image loaded from the URL.
                avatars[idxCard].SetAvatar(player);
            }
            else
            {
                Assets.GetAvatarTexture(player.avatarUrl, (tex) => avatars[idxCard].SetAvatarImage(tex));
            }

            avatars[idxCard].SetColor((int)player.idxColor);

        }
    }

    public void ClearAllianceButtons()
    {
        for (int i = 0; i < GameManager.PLAYERS_MAX - 2; i++){
            Get<RawImage>(goPlayers[i], "sideAlliance/btnAttack" + i + "/button/mask/avatar").texture = null;
        }
    }


    void ToggleAttackButtons(int idxCard, bool visible)
    {
        const int maxButtons = GameManager.PLAYERS_MAX - 2;
        // Only buttons that SetPlayer would show are touched, so unused slots stay hidden when an
        // ignore is lifted.
        int visibleButtons = GameManager.players.Length - 2;

        for (int i = 0; i < maxButtons; i++)
        {
            if (i < visibleButtons)
                attackButtons[idxCard][i].SetActive(visible);
        }
    }

    #region CALLBACKS
    void OnClickFlip(int idxCard)
    {
        // The clicked card cycles its side. From any back side it returns to the front. From the
        // front it goes to smileys on the device player's own card and to alliance on any other
        // card. Every other card flips to the front after 0.15 seconds; Flip returns at once for
        // cards already there. Focus moves to the flip button on the side being shown.
        Player player = GetPlayerAtCardIndex(idxCard);

        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            if (i == idxCard)
            {
                if (playerSideCurrent[idxCard] != eSide.front)
                {
                    Flip(idxCard, eSide.front, 0f, true);
                    UIManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideFront/btnFlip"), true);
                }
                else if (player.isDevice)
                {
                    Flip(idxCard, eSide.smileys, 0f, true);
                    UIManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideSmileys/btnFlip"), true);
                }
                else
                {
                    Flip(idxCard, eSide.alliance, 0f, true);
                    UIManager.game.hoverManager.SetFocus(Get<HoverButton>(goPlayers[idxCard], "sideAlliance/btnFlip"), true);
                }
            }
            else
            {
                Flip(i, eSide.front, 0.15f, true);
            }
        }
    }

    void OnClickAlliance(int idxCard)
    {
        Player player = GetPlayerAtCardIndex(idxCard);
        // A new request is sent only when there is no alliance, no incoming or outgoing request,
        // and the player is not ignored. requestSent then blocks repeat requests until a reply
        // arrives.
        if (!allianceExists[idxCard] && !pendingRequests[idxCard] && !requestSent[idxCard] && !ignoredPlayers[idxCard])
        {
            UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_allianceRequestSent, player.name);
            requestSent[idxCard] = true;
            NetworkRisk.SendAllianceRequest((int)GameManager.game.devicePlayer.idxPlayer, (int)player.idxPlayer);
        }
        else if (allianceButtons[idxCard].buttonState == DepressButtonAlliance.eAllianceButtonState.Accepted)
        {
            // Otherwise, a click while the button shows Accepted breaks the alliance both locally
            // and over the network.
            NetworkRisk.BreakAlliance((int)GameManager.game.devicePlayer.idxPlayer, idxCard);
            OnAllianceBroken(idxCard);
        }
        // The button state is refreshed on every path, so a click that changes nothing still
        // redraws it.
        UpdateAllianceButtons(idxCard);
    }


    void OnClickLetsAttack(int idxCard, int idxBtn)
    {
        // preventing spam
        if (Time.time - attackRequestTimes[idxCard] < attackRequestCooldown)
        {
            UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_attackRequestSpam);
            return;
        }

        var player = GetPlayerAtCardIndex(idxCard);
        Player playerToAttack = GetPlayerLetsAttackAt(idxCard, idxBtn);

        // The timestamp is stored only for requests that go out. A request at t = 100 blocks that
        // card until t = 160, and clicks in between do not extend the wait.
        attackRequestTimes[idxCard] = Time.time;

        // The message carries the device player, the card's player who receives the request, and
        // the target chosen by GetPlayerLetsAttackAt.
        NetworkRisk.SendAttackRequest((int)GameManager.game.devicePlayer.idxPlayer, (int)player.idxPlayer, (int)playerToAttack.idxPlayer);
        UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_attackRequestSent, player.name);

        // achievements
        Data.achievements.a_agreeAttackRequest10.IncrementAchievement(1);
    }

    void OnClickSmiley(int idxSmiley)
    {
        // Picking the emoji that is already shown clears it to -1.
        if (GameManager.game.devicePlayer.idxSmiley == idxSmiley)
        {
            // if player selbects same smiley, clear it.
            idxSmiley = -1;
        }

        // achievements
        GameManager.game.devicePlayer.idxSmiley = idxSmiley;
        Data.achievements.a_emojis10.IncrementAchievement(1);
        // The local change is applied and redrawn immediately, and sent to a connected cast
        // display, before the rate limit is checked.
        OnUpdateState();

        if (UIManagerCast.isConnected)
        {
            UIManagerCast.game.SetPlayerEmoji(GameManager.game.devicePlayer, idxSmiley);
        }

        // Only the broadcast is rate limited. An emoji at t = 20 is broadcast, one at t = 30 is
        // shown locally but not sent, and sending resumes from t = 35. Clearing the emoji is never
        // broadcast.
        if (Time.time  < emojiNotificationTime + emojiNotificationCooldown)
            return;

        if (idxSmiley >= 0) {
            emojiNotificationTime = Time.time;
            NetworkRisk.ShowEmoji((int)GameManager.game.devicePlayer.idxPlayer, idxSmiley);
        }
    }

    void OnClickAcceptAlliance(int idxCard)
    {
        // Accepting records the alliance, clears both request flags and the denial count, and
        // hides the request panel. It then notifies the network, drops the flag in and returns
        // focus to the card's flip button.
        allianceExists[idxCard] = true;
        pendingRequests[idxCard] = false;
        requestSent[idxCard] = false;
        ToggleRequestBG(idxCard, false);
        requestDenials[idxCard] = 0;
        NetworkRisk.AcceptAllianceRequest((int)GameManager.game.devicePlayer.idxPlayer, (int)GetPlayerAtCardIndex(idxCard).idxPlayer);
        if(allianceExists[idxCard])
        {
            Data.achievements.a_alliance1.IncrementAchievement(1);
            Data.achievements.a_alliance25.IncrementAchievement(1);
            Data.achievements.a_alliance50.IncrementAchievement(1);
        }
        ToggleAllianceFlag(idxCard);
        UpdateAllianceButtons(idxCard);
        frontFlipButtons[idxCard].GetComponent<Selectable>().Select();
    }

    void OnClickRejectAlliance(int idxCard)
    {
        // Each rejection adds to requestDenials. The second one in a row stores the card in
        // idxSpammer, opens a popup offering to block that player, and restarts the count at 0.
        allianceExists[idxCard] = false;
        ToggleRequestBG(idxCard, false);
        pendingRequests[idxCard] = false;
        requestDenials[idxCard]++;
        if ( requestDenials[idxCard] == 2)
        {
            idxSpammer = idxCard;
            UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnCloseBlockPlayerMessage, Data.copy.popup_blockRequester, GetPlayerAtCardIndex(idxCard).name);
            requestDenials[idxCard] = 0;
        }
        NetworkRisk.RejectAllianceRequest((int)GameManager.game.devicePlayer.idxPlayer, (int)GetPlayerAtCardIndex(idxCard).idxPlayer);
        UpdateAllianceButtons(idxCard);
        frontFlipButtons[idxCard].GetComponent<Selectable>().Select();
    }

    void OnCloseBlockPlayerMessage(OverlayPopup.eResponse response)
    {
        // Only a confirm answer turns on the ignore toggle and applies the ignore to the stored
        // card.
        if (response == OverlayPopup.eResponse.confirm)
        {
            ignoreToggles[idxSpammer].isOn = true;
            OnIgnoreSettingsChanged(idxSpammer, true);
            NetworkRisk.IgnorePlayer((int)GameManager.game.devicePlayer.idxPlayer, idxSpammer);
        }
    }

    void OnIgnoreSettingsChanged(int idxCard, bool ignore)
    {
        // Any change to the ignore state restarts the denial count. Ignoring hides the card's
        // attack buttons and breaks an existing alliance; un-ignoring shows the buttons again.
        ignoredPlayers[idxCard] = ignore;
        requestDenials[idxCard] = 0;
        if (ignore)
        {
            NetworkRisk.IgnorePlayer((int)GameManager.game.devicePlayer.idxPlayer, idxCard);
            ToggleAttackButtons(idxCard, false);
            if (allianceExists[idxCard])
            {
                NetworkRisk.BreakAlliance((int)GameManager.game.devicePlayer.idxPlayer, idxCard);
                OnAllianceBroken(idxCard);
            }
        }
        else
        {
            NetworkRisk.UnIgnorePlayer((int)GameManager.game.devicePlayer.idxPlayer, idxCard);
            ToggleAttackButtons(idxCard, true);
        }
        UpdateAllianceButtons(idxCard);
    }
    #endregion

    #region ALLIANCE NETWORKING
    public void OnAllianceRequestReceived(int idxCard)
    {
        pendingRequests[idxCard] = true;
        // Requests from an ignored player are rejected automatically after a random whole number
        // of seconds from 5 to 9, with no popup or alert. The int overload of Random.Range
        // excludes its upper bound of 10.
        if (ignoredPlayers[idxCard])
        {
            DOVirtual.DelayedCall(Random.Range(5, 10), () =>
            {
                NetworkRisk.RejectAllianceRequest((int)GameManager.game.devicePlayer.idxPlayer, (int)GetPlayerAtCardIndex(idxCard).idxPlayer);
                UpdateAllianceButtons(idxCard);
            });
        }
        else
        {
            // For players who are not ignored, the footer alert count goes up. A notification with
            // tick and cross buttons then routes the answer to the same accept and reject handlers
            // as the card buttons.
            UIManager.game.footer.IncrementPlayerAlertCount(GetPlayerAtCardIndex(idxCard));
            pendingRequests[idxCard] = true;

            // The notification text uses GameManager.players[idxCard], which is the same player
            // GetPlayerAtCardIndex returns for this card.
            var player = GameManager.players[idxCard];
            string playerColor = Config.hexPlayerColorTooltip[player.idxColor];
            string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
            UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceRequested.Vars(playerColor, playerColorName), showTick: true, showCross: true, (response) =>
            {
                if (response == OverlayPopup.eResponse.confirm)
                {
                    OnClickAcceptAlliance(idxCard);
                }
                else if (response == OverlayPopup.eResponse.reject)
                {
                    OnClickRejectAlliance(idxCard);
                }
            });

            UpdateAllianceButtons(idxCard);
            ToggleRequestBG(idxCard, true);
        }
    }

    public void OnAllianceRequestAccepted(int idxCard)
    {
        // A reply is ignored unless this device has a request open with that card, either sent or
        // pending.
        if (!requestSent[idxCard] && !pendingRequests[idxCard]) return;
        allianceExists[idxCard] = true;
        requestSent[idxCard] = false;
        pendingRequests[idxCard] = false;

        var player = GameManager.players[idxCard];
        string playerColor = Config.hexPlayerColorTooltip[player.idxColor];
        string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceAccepted.Vars(playerColor, playerColorName), showTick: false, showCross: false, callback: null);
        ToggleRequestBG(idxCard, false);
        if (allianceExists[idxCard])
        {
            Data.achievements.a_alliance1.IncrementAchievement(1);
            Data.achievements.a_alliance25.IncrementAchievement(1);
            Data.achievements.a_alliance50.IncrementAchievement(1);
        }
        ToggleAllianceFlag(idxCard);
        UpdateAllianceButtons(idxCard);
    }

    public void OnAllianceRequestRejected(int idxCard)
    {
        // The same guard applies here. A rejection clears requestSent and shows a plain
        // notification without buttons.
        if (!requestSent[idxCard] && !pendingRequests[idxCard]) return;
        allianceExists[idxCard] = false;
        requestSent[idxCard] = false;

        var player = GameManager.players[idxCard];
        string playerColor = Config.hexPlayerColorTooltip[player.idxColor];
        string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceRejected.Vars(playerColor, playerColorName), showTick: false, showCross: false, callback: null);
        UpdateAllianceButtons(idxCard);
    }

    public void OnAllianceBroken(int idxCard)
    {
        // Breaking clears the alliance and the denial count and raises the flag back up. Callers
        // send the network message themselves where it is needed.
        allianceExists[idxCard] = false;
        requestDenials[idxCard] = 0;
        ToggleAllianceFlag(idxCard);
        UpdateAllianceButtons(idxCard);

        Data.achievements.a_breakAlliance5.IncrementAchievement(1);
    }

    public void OnPlayerQuit(int idxPlayer)
    {
        // A quitting player triggers a notice only if allied with the device player, and the
        // alliance is then broken locally.
        if (allianceExists[idxPlayer])
        {
            var player = GameManager.players[idxPlayer];
            string playerColor = Config.hexPlayerColorTooltip[player.idxColor];
            string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
            UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(GameManager.players[idxPlayer].avatarIdx, GameManager.players[idxPlayer].avatarUrl, GameManager.players[idxPlayer].name, GameManager.players[idxPlayer].idxColor, Data.notifications.gameNotification_allianceBroken.Vars(playerColor, playerColorName), showTick: false, showCross: false, callback: null);
            OnAllianceBroken(idxPlayer);
        }
    }

    void UpdateAllianceButtons(int idx)
    {
        // Precedence runs Blocked, then Accepted, then Requested (sent or pending), then Default.
        // An ignored player therefore shows Blocked even with a pending request.
        if (ignoredPlayers[idx])
            allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Blocked);
        else if (allianceExists[idx])
            allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Accepted);
        else if (requestSent[idx] || pendingRequests[idx])
            allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Requested);
        else
            allianceButtons[idx].SetState(DepressButtonAlliance.eAllianceButtonState.Default);
    }

    #endregion


    public void OnAttackRequest(int idxFromPlayer, int idxAttackPlayer)
    {
        // Requests from a player the device player ignores are dropped silently.
        if (ignoredPlayers[idxFromPlayer])
        {
            Debug.Log("Player ignored");
            return;
        }

        Player playerRequest = null;
        Player playerAttack = null;
        // Both players must be found by idxPlayer before anything is shown. The names and colours
        // below come from GameManager.players indexed by those same numbers.
        foreach (var player in GameManager.players)
        {
            if (player.idxPlayer == idxFromPlayer)
                playerRequest = player;
            else if (player.idxPlayer == idxAttackPlayer)
                playerAttack = player;
        }
        if (playerRequest == null || playerAttack == null)
        {
            Debug.LogError("Player not found for attack request");
            return;
        }

        var player1 = GameManager.players[idxFromPlayer];
        string player1Color = Config.hexPlayerColorTooltip[player1.idxColor];
        string player1ColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player1.idxColor];
        var player2 = GameManager.players[idxAttackPlayer];
        string player2Color = Config.hexPlayerColorTooltip[player2.idxColor];
        string player2ColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player2.idxColor];
        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player1.avatarIdx, player1.avatarUrl, player1.name, player1.idxColor, player2.avatarIdx, player2.avatarUrl, player2.name, player2.idxColor, Data.notifications.gameNotification_attackRequested.Vars(player1Color, player1ColorName, player2.name, player2Color, player2ColorName), showTick: false, showCross: false, callback: null);
    }

    public void OnIgnored(int idxCard, bool ignored)
    {
        // Runs when another player changes whether they ignore the device player. The outgoing
        // request is cleared and the request panel closes instantly. While ignored, the card
        // returns to the front and only the select button works. When the ignore is lifted, the
        // flip button returns and any request still pending reopens its panel.
        requestSent[idxCard] = false;
        ToggleRequestBG(idxCard, false,  true);
        if(ignored) { 

            if(playerSideCurrent[idxCard] != eSide.front)
                Flip(idxCard, eSide.front, 0f, false);
            ignoredBy[idxCard] = true;
            frontFlipButtons[idxCard].SetActive(false);
            frontcardSelectButtons[idxCard].enabled = true;
        }
        else
        {
            ignoredBy[idxCard] = false;
            frontFlipButtons[idxCard].SetActive(true);
            frontcardSelectButtons[idxCard].enabled = false;

            if (pendingRequests[idxCard])
            {
                ToggleRequestBG(idxCard, true);
            }
        }
        UpdateAllianceButtons(idxCard);
    }

    public void OnPlayerTradedCards(int idxColor, int bonusTroops)
    {
        Player player = null;
        // Finds the first player with the traded colour. If none matches, no notification is
        // shown.
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            if (GameManager.players[i].idxColor == idxColor)
            {
                player = GameManager.players[i];
                break;
            }
        }

        if (player != null)
        {
            string playerColor = Config.hexPlayerColorTooltip[player.idxColor];
            string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
            UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_cardsTraded.Vars(playerColor, playerColorName, bonusTroops), showTick: false, showCross: false, callback: null);
        }
    }
        #endregion

    #region ANIM
    void ToggleRequestBG(int idxCard, bool visible, bool instant = false)
    {

        // The activeSelf checks on the background make a repeated show or hide a no-op. Opening
        // animates the panel height from 0 to 280 while the background fades in over 0.2 seconds.
        // Closing runs the reverse and deactivates both objects when the fade completes. instant
        // skips the animations.
        if (visible)
        {
            if (allianceBGs[idxCard].gameObject.activeSelf) 
                return;

            var rtPanel = allianceRequestPanels[idxCard].GetComponent<RectTransform>();

            // While the panel is open, the flip button sits just before it in sibling order, so
            // the panel draws over the flip button.
            frontFlipButtons[idxCard].transform.SetSiblingIndex(allianceRequestPanels[idxCard].transform.GetSiblingIndex() - 1);

            if (instant)
            {
                allianceBGs[idxCard].gameObject.SetActive(true);
                rtPanel.height(280);
                allianceBGs[idxCard].alpha = 1;
                allianceRequestPanels[idxCard].gameObject.SetActive(true);
            }
            else
            {
                allianceBGs[idxCard].gameObject.SetActive(true);
                allianceBGs[idxCard].alpha = 0;
                allianceBGs[idxCard].DOFade(1, 0.2f);
                allianceRequestPanels[idxCard].gameObject.SetActive(true);
                allianceRequestPanels[idxCard].gameObject.SetActive(true);
                rtPanel.height(0);
                DOVirtual.Float(0, 280, Data.ani.game_alliancePanelPop.duration, (newHeight) => rtPanel.height(newHeight));
            }
        }
        else
        {
            if (!allianceBGs[idxCard].gameObject.activeSelf) 
                return;

            var rtPanel = allianceRequestPanels[idxCard].GetComponent<RectTransform>();

            // Closing restores the flip button's place right after bkgName, as set in Init.
            frontFlipButtons[idxCard].transform.SetSiblingIndex(Get<Transform>(goPlayers[idxCard], "sideFront/bkgName").GetSiblingIndex() + 1);

            if (instant)
            {
                rtPanel.height(0);
                allianceBGs[idxCard].alpha = 0;
                allianceBGs[idxCard].gameObject.SetActive(false);
                allianceRequestPanels[idxCard].gameObject.SetActive(false);
            }
            else
            {
                rtPanel.height(280);
                DOVirtual.Float(280, 0, Data.ani.game_alliancePanelPop.duration, (newHeight) => rtPanel.height(newHeight));
                allianceBGs[idxCard].alpha = 1;
                allianceBGs[idxCard].DOFade(0, 0.2f).OnComplete(() =>
                {
                    allianceBGs[idxCard].gameObject.SetActive(false);
                    allianceRequestPanels[idxCard].gameObject.SetActive(false);
                });
            }
        }
    }

    void ToggleAllianceFlag(int idxCard)
    {
        var rtFlag = allianceFlags[idxCard].GetComponent<RectTransform>();
        // Kill(true) completes the running tween. A pending hide therefore runs its OnComplete and
        // deactivates the flag before a new drop makes it active again.
        if (allianceFlagTweens[idxCard] != null)
            allianceFlagTweens[idxCard].Kill(true);

        if (allianceExists[idxCard])
        {
            rtFlag.gameObject.SetActive(true);
            // The flag drops in by scaling Y from 0 to 1 along the scaleY_in curve. Removal scales
            // it to 0 along scaleY_out and then deactivates it.
            rtFlag.localScale = new Vector3(1, 0, 1);
            allianceFlagTweens[idxCard] = rtFlag.DOScaleY(1, Data.ani.game_allianceFlagDrop.duration).SetCurve(Data.ani.game_allianceFlagDrop, "scaleY_in");
        }
        else
        {
            allianceFlagTweens[idxCard] = rtFlag.DOScaleY(0, Data.ani.game_allianceFlagDrop.duration).SetCurve(Data.ani.game_allianceFlagDrop, "scaleY_out").OnComplete(() => rtFlag.gameObject.SetActive(false));
        }
    }

    // --------------------------------------------------
    // CARD ANIMATION
    // --------------------------------------------------
    void Flip(int idx, eSide side, float timeDelay, bool setHoverFocus = false)
    {
        // Flip checks against playerSideCurrent, which updates only when the animation ends. The
        // sound plays and the coroutine runs on UIManager.instance. Controller focus moves to the
        // new side's flip button at once, not after the animation.
        if (playerSideCurrent[idx] == side) return;

        Data.audio.sfx_GamePlayerCardFlip.Play();
        GameObject _playerSideA = playerSides[idx][playerSideCurrent[idx]];
        GameObject _playerSideB = playerSides[idx][side];
        IEnumerator coroutine = IFlipAnimation(idx, side, timeDelay, goPlayers[idx].transform, _playerSideA.transform, _playerSideB.transform);
        UIManager.instance.StartCoroutine(coroutine);

        if (setHoverFocus) {
            if (Platform.isTvOS || Platform.isStandalone)
                Get<HoverButton>(playerSides[idx][side], "btnFlip").Select();
        }
    }

    IEnumerator IFlipAnimation(int idx, eSide side, float timeDelay, Transform tr, Transform trSubSideA, Transform trSubSideB)
    {
        // After the delay, with t0 = 0.15 and t1 = 0.25, the card moves 30 units in z for 0.15 s.
        // It then rotates 180 degrees from 0.15 to 0.40 and moves back from 0.40 to 0.55. The
        // sides swap at 0.275, halfway through the rotation. The final reset happens at 0.675,
        // after every tween has ended.
        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeDelay));

        float t0 = 0.15f;
        float t1 = 0.25f;

        var sideA = playerSideCurrent[idx];
        var sideB = side;

        // The side that is neither leaving nor arriving is hidden, so only two sides take part in
        // the flip.
        foreach (var s in (eSide[])System.Enum.GetValues(typeof(eSide)))
        {
            if (s != sideA && s != sideB)
            {
                SetSideVisible(idx, s, false);
                break;
            }
        }

        trSubSideA.localEulerAngles = Vector3.up * 0;
        // The arriving side starts turned 180 degrees, so it faces forward once the parent has
        // turned 180.
        trSubSideB.localEulerAngles = Vector3.up * 180;

        SetSideVisible(idx, sideA, true);
        SetSideVisible(idx, sideB, false);

        tr.DOLocalMoveZ(-30, t0);
        tr.DOLocalRotate(new Vector3(0, 180, 0), t1).SetDelay(t0);
        tr.DOLocalMoveZ(0, t0).SetDelay(t0 + t1);

        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(t0 + t1 / 2));

        SetSideVisible(idx, sideA, false);
        SetSideVisible(idx, sideB, true);

        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(t0 + t1));

        // All rotations go back to zero, which shows the new side face on, and only then is it
        // recorded as current.
        tr.localEulerAngles = Vector3.zero;
        trSubSideA.localEulerAngles = Vector3.zero;
        trSubSideB.localEulerAngles = Vector3.zero;
        playerSideCurrent[idx] = sideB;
    }

    void SetSideVisible(int idx, eSide side, bool isVisible)
    {
        playerSides[idx][side].SetActive(isVisible);
    }
    #endregion

    #region UTILS
    public Player GetPlayerAtCardIndex(int idxCard)
    {
        // Card index and player array index are the same. An index at or beyond
        // GameManager.players.Length throws.
        return GameManager.players[idxCard];
    }

    public int GetPlayerCountriesOwnershipCount(Player player)
    {
        int count = 0;
        // Counts map countries whose owner is this player, by reference.
        for (int i = 0; i < PackManager.map.countries.Length; i++)
            if (PackManager.map.countries[i].player == player)
                count++;

        return count;
    }

    public float GetPlayerCountriesOwnershipPercent(Player player)
    {
        // Returns a fraction from 0 to 1, not a percent; 21 of 42 countries gives 0.5. A map with
        // no countries gives 0/0, which is NaN in float.
        float count = (float)GetPlayerCountriesOwnershipCount(player);
        count /= (float)PackManager.map.countries.Length;

        return count;
    }

    public float GetCountriesOwnershipCount(Player player)
    {
        // Computes the same fraction as GetPlayerCountriesOwnershipPercent.
        float count = (float)GetPlayerCountriesOwnershipCount(player);
        count /= (float)PackManager.map.countries.Length;

        return count;
    }

    public int GetPlayerContinentOwnershipCount(Player player)
    {
        // Counts continents from the player's continentsOwn array rather than from the map.
        return player.continentsOwn.Length;
    }

    public int GetPlayerTotalUnits(Player player)
    {
        int total = 0;
        // Sums units over the countries this player owns, giving 0 if the player owns none.
        for (int i = 0; i < PackManager.map.countries.Length; i++)
        {
            if (PackManager.map.countries[i].player == player)
            {
                total += PackManager.map.countries[i].units;
            }
        }
        return total;
    }

    Player GetPlayerLetsAttackAt(int idxCard, int idxButton)
    {
        var playerAtCardIndex = GetPlayerAtCardIndex(idxCard);

        // Lists the players other than the card's player and the device player, in
        // GameManager.players order. An index past the end of the list falls back to the first
        // entry. Callers ask only for indexes below players.Length - 2.
        List<Player> players_ = new List<Player>();
        foreach (var p in GameManager.players)
            if (p != playerAtCardIndex && p != GameManager.game.devicePlayer)
                players_.Add(p);

        if(idxButton < players_.Count)
            return players_[idxButton];
        else
            return players_[0];
    }

    public void SetAllianceRequestVisible(Player player, bool visible)
    {
        // Indexes the panels by the player's idxPlayer, treating it as the card index.
        allianceRequestPanels[player.idxPlayer].SetActive(visible);
    }
    #endregion

    #region COLOUR UTILS
    public static Color GetHSB(Color c, float sPhotoshop, float bPhotoshop)
    {
        HSBColor color_ = new HSBColor(c);

        // Adds sPhotoshop / 100 to saturation and bPhotoshop / 100 to brightness, so arguments of
        // 100 and -50 mean +1.0 and -0.5.
        color_.s += sPhotoshop / 100;
        color_.b += bPhotoshop / 100;

        return color_.ToColor();
    }
    #endregion
}
