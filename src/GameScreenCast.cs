/*
 * Drives the in-game overlay of a cast screen: a row of player panels, a stats block for the
 * player whose turn it is, a pause panel, a get-ready countdown, a troop flight icon and timed
 * announcements for units, cards, defeats and claimed continents. Init clones the first player
 * panel and get-ready portrait up to GameManager.PLAYERS_MAX seats and caches the children it
 * animates, so it has to run before Enter, SetPlayers or any announcement call. SetPlayers fills
 * uiPlayers, the ordered list of panels still in play, and OnUpdateState, OnChromecastConnected,
 * SetupPlayerDefeated and the card announcement look players up in it, reorder it or shrink it.
 * Nearly all visuals are DOTween tweens and DOVirtual delayed calls, while the shared flags
 * paused, isShowingGetReady and announcementActive decide whether a new pause or announcement
 * request is applied or skipped.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class GameScreenCast : BaseScreenCast
{
    /// <summary>
    /// One panel per possible seat, filled in Init; after SetPlayers index i matches
    /// GameManager.players[i], and seats past the game's player count are set up with a null
    /// player.
    /// </summary>
    private GamePlayerCast[] players = new GamePlayerCast[GameManager.PLAYERS_MAX];
    /// <summary>
    /// Portraits for the get-ready overlay, indexed like players; hidden at the end of Init and set
    /// up again each time IGetReady runs.
    /// </summary>
    private GamePlayerPortraitCast[] getReadyPlayers = new GamePlayerPortraitCast[GameManager.PLAYERS_MAX];
    /// <summary>
    /// Degrees added around the z axis on every paused frame; Update applies it without a delta
    /// time, so the glow spins faster at higher frame rates.
    /// </summary>
    private const float glowRotationSpeed = -0.125f;
    /// <summary>
    /// Seconds of unscaled time between flips of GamePlayerCast.showInfoPercent, which swaps every
    /// panel between avatar and percentage.
    /// </summary>
    private const float toggleInfoDelay = 8f;
    /// <summary>
    /// Index into uiPlayers, not into players, of the panel whose turn it is; SetPlayers sets it to
    /// -1 so the first OnUpdateState always counts as a turn change and lays the panels out.
    /// </summary>
    private int currentPlayer;
    private int currentPlayerColor;
    private TextMeshProUGUI txtActivePercentage;
    private TextMeshProUGUI txtActiveUnits;
    private Image iconActiveSoldier;
    /// <summary>
    /// Compared in SetPaused so repeated pause or unpause requests do nothing; Enter sets it to
    /// true before GameUnpaused so that call is not skipped.
    /// </summary>
    private bool paused;
    private CanvasGroup pauseBkg;
    private TextMeshProUGUI txtPaused;
    private Transform pauseGlow;
    /// <summary>
    /// The pause panel fade currently running; SetPaused kills it before starting the opposite fade
    /// so the two never fight over the alpha.
    /// </summary>
    private Tweener bkgTween;
    /// <summary>
    /// Counts down in Update while not paused and is refilled to toggleInfoDelay on each flip and
    /// on Enter.
    /// </summary>
    private float toggleInfoTimer;
    private GameTimerCast turnTimer;
    [HideInInspector]
    public Transform unitsContainer;
    private RectTransform bkgUnits, bkgPercentage;
    /// <summary>
    /// Anchored positions read once in Init; the stats animations reset to them before each slide
    /// so an interrupted tween cannot shift the baseline for the next turn.
    /// </summary>
    private Vector3 percentRestPos, unitRestPos, soliderRestPos;
    public bool fastForwardTurn;
    /// <summary>
    /// Vertical distance in anchored units that the units and percentage texts drop out by and drop
    /// back in from.
    /// </summary>
    protected float dropDistance = 25f;

    #region Get Ready    
    private RectTransform bkgGetReady;
    #endregion

    #region Troop Animation
    private RectTransform troopAnim;
    #endregion

    #region Active Player Info
    /// <summary>
    /// True from ShowGetReadySequence until the countdown finishes; SetupContinentClaimed returns
    /// early while it is set.
    /// </summary>
    public bool isShowingGetReady;
    private RectTransform trActiveStats;
    private CanvasGroup cgActiveStats;
    #endregion

    #region Announcements
    private CanvasGroup cgTroopAnnouncement, cgAnnounceBG;
    private RectTransform announceGlow;
    private RectTransform trAnnouncementPlayer;
    private GamePlayerPortraitCast announcementPlayer;
    private CanvasGroup cgAnnouncementTxt;
    private TextMeshProUGUI txtAnnouncement;
    private Vector3 txtRestPos;
    /// <summary>
    /// Set while a defeat, card or continent announcement owns cgAnnounceBG; SetupCardsReceived and
    /// SetupContinentClaimed return early while it is true, and each one clears it in its closing
    /// callback.
    /// </summary>
    private bool announcementActive;
    private CanvasGroup cgContinentClaimed;
    private Image imgContinentBG;
    private TextMeshProUGUI txtContinentTitle, txtContinentName;
    /// <summary>
    /// The five imgCard children of groupCards; SetupCardsReceived shows at most this many cards
    /// whatever the count it receives.
    /// </summary>
    private RectTransform[] cards;
    private CanvasGroup cgCards;
    #endregion

    public GameObject bgVignette;
    public GameObject bgGlow;
    public GameNewsCast news;
    /// <summary>
    /// Extra seconds added to every card's wait before it flies from the stack to its target.
    /// </summary>
    public float part2DelayAdd = 0.2f;
    /// <summary>
    /// Uniform scale each card shrinks to while flying to its target.
    /// </summary>
    public float part2FinalScale = 0.35f;
    /// <summary>
    /// Panels of players still in play, in seat order; defeated players are removed, and a panel's
    /// position in this list, not its seat, drives its slot in the row.
    /// </summary>
    public System.Collections.Generic.List<GamePlayerCast> uiPlayers;
    public bool gameStarted;
    public bool prevFastFoward;
    /// <summary>
    /// When true, AnimateActivePlayerInfo and BuildInActiveInfo return without touching the stats
    /// block.
    /// </summary>
    private bool isCCBuilding;
    private bool CCrefresh;
    private Color CCrefreshColor;
    private Tweener announceTextTween;

    #region Playa Copy

    /// <summary>
    /// Online setups get a 10-second get-ready with a visible countdown, offline ones a 5-second
    /// one without it.
    /// </summary>
    private bool isOnline { get { return Config.SetupIsOnline; } }
    #endregion    

    #region ENTER & EXIT
    /// <summary>
    /// Ties this screen to eState.game through the base constructor.
    /// </summary>
    public GameScreenCast() : base(eState.game) { }
    /// <summary>
    /// Builds every seat from the scene templates, caches the UI pieces later methods animate, and
    /// leaves the pause panel, get-ready overlay, troop icon and announcement roots hidden.
    /// </summary>
    public override void Init()
    {
        base.Init();

        // Players
        GameObject playerTemplate = transform.Find("player0").gameObject;
        // The first get-ready portrait in the scene acts as the template for the other seats.
        GameObject getReadyPlayerTemplate = Get<RectTransform>("bkgGetReady/groupPlayers/ringPlayer0").gameObject;
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            GameObject go;
            GameObject getReadyGo;
            // Seat 0 reuses the objects already in the scene; every other seat is cloned from them
            // under the same parent.
            if (i == 0)
            {
                go = playerTemplate;
                getReadyGo = getReadyPlayerTemplate;
            }
            else
            {
                go = (GameObject)Instantiate(playerTemplate, playerTemplate.transform.position, Quaternion.identity);
                go.transform.SetParent(playerTemplate.transform.parent);
                // Each clone is inserted at the template's current index, which keeps the template
                // last among them, so seat 0 draws above every clone.
                go.transform.SetSiblingIndex(playerTemplate.transform.GetSiblingIndex());
                getReadyGo = (GameObject)Instantiate(getReadyPlayerTemplate, getReadyPlayerTemplate.transform.position, Quaternion.identity);
                getReadyGo.transform.SetParent(getReadyPlayerTemplate.transform.parent);
            }
            // SetParent keeps the world transform by default, which can change the local scale, so
            // it is reset to one for both the panel and the portrait.
            go.transform.localScale = Vector3.one;
            // Initial row layout, 205 units apart from x 125: seat 2 starts at 125 + 205 * 2 =
            // 535; OnUpdateState and OnChromecastConnected move panels later.
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(125 + (205) * i, 0);
            players[i] = new GamePlayerCast(go);
            getReadyGo.transform.localScale = Vector3.one;
            getReadyPlayers[i] = new GamePlayerPortraitCast(getReadyGo);
        }

        // Portraits stay hidden until IGetReady sets them up and pops them in.
        for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
        {
            getReadyPlayers[i].gameObject.SetActive(false);
        }

        txtActivePercentage = Get<TextMeshProUGUI>("activeStats/txtPercentage");
        txtActiveUnits = Get<TextMeshProUGUI>("activeStats/unitContainer/txtUnits");
        iconActiveSoldier = Get<Image>("activeStats/unitContainer/iconSoldier");

        // Pause
        pauseBkg = Get<CanvasGroup>("module_paused");
        // Moving the pause panel to the last sibling makes it draw over everything else under the
        // same parent.
        pauseBkg.GetComponent<RectTransform>().SetAsLastSibling();
        txtPaused = Get<TextMeshProUGUI>("module_paused/panel/txtPaused");
        pauseGlow = Get<Transform>("module_paused/panel/glow");
        pauseBkg.gameObject.SetActive(false);

        turnTimer = Get<GameTimerCast>("bgTimer");
        unitsContainer = Get<Transform>("UnitsContainer");
        bkgPercentage = Get<RectTransform>("activeStats/bkgPercentage");
        bkgUnits = Get<RectTransform>("activeStats/bkgUnits");
        // Read before any animation so these are the true resting spots of the percentage text and
        // the unit container.
        percentRestPos = txtActivePercentage.rectTransform.anchoredPosition;
        unitRestPos = Get<RectTransform>("activeStats/unitContainer").anchoredPosition;

        #region Get Ready        
        bkgGetReady = Get<RectTransform>("bkgGetReady");
        bkgGetReady.gameObject.SetActive(false);
        #endregion Get Ready

        #region Active Player Info        
        trActiveStats = Get<RectTransform>("activeStats");
        cgActiveStats = trActiveStats.GetComponent<CanvasGroup>();

        #endregion Active Player Info

        #region Troop Animation
        troopAnim = Get<RectTransform>("AnimTroop");
        troopAnim.gameObject.SetActive(false);
        #endregion Troop Animation

        #region Announcements
        cgTroopAnnouncement = Get<CanvasGroup>("troopAnnouncement");
        cgTroopAnnouncement.alpha = 0f;
        cgAnnounceBG = Get<CanvasGroup>("bkgAnnouncement");
        cgAnnounceBG.alpha = 0f;

        trAnnouncementPlayer = Get<RectTransform>("bkgAnnouncement/playerPortrait");
        announcementPlayer = new GamePlayerPortraitCast(trAnnouncementPlayer.gameObject);
        trAnnouncementPlayer.gameObject.SetActive(false);

        // The announcement title, cards, continent panel, vignette and glow are all looked up
        // inside the announcement background.
        txtAnnouncement = Get<TextMeshProUGUI>(cgAnnounceBG.gameObject, "txtTitle");
        cgAnnouncementTxt = txtAnnouncement.GetComponent<CanvasGroup>();
        txtAnnouncement.text = string.Empty;
        txtRestPos = txtAnnouncement.rectTransform.anchoredPosition;

        cgCards = Get<CanvasGroup>(cgAnnounceBG.gameObject, "groupCards");
        // Exactly five card slots, imgCard0 to imgCard4, are expected under groupCards.
        cards = new RectTransform[5];
        for (var i = 0; i < 5; ++i)
        {
            cards[i] = Get<RectTransform>(cgCards.gameObject, "imgCard" + i);
        }
        cgCards.alpha = 0f;

        cgContinentClaimed = Get<CanvasGroup>(cgAnnounceBG.gameObject, "continentClaimed");
        txtContinentTitle = Get<TextMeshProUGUI>(cgContinentClaimed.gameObject, "txtTitle");
        imgContinentBG = Get<Image>(cgContinentClaimed.gameObject, "bkgPanel");
        txtContinentName = Get<TextMeshProUGUI>(imgContinentBG.gameObject, "txtContinent");
        cgContinentClaimed.alpha = 0f;

        bgVignette = Get<Transform>(cgAnnounceBG.gameObject, "vignette").gameObject;
        bgVignette.SetActive(false);

        bgGlow = Get<Transform>(cgAnnounceBG.gameObject, "glow").gameObject;
        bgGlow.SetActive(false);
        #endregion

        // The news strip is initialised here and entered again on every Enter.
        news = BaseCore.Get<GameNewsCast>(gameObject, "newsMessage");
        news.Init();

        // Both announcement roots start inactive and are switched on only while an announcement
        // plays.
        UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
        UIManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, false);
    }

    /// <summary>
    /// Resets the screen for a new game; it returns early if the screen is not active, if Init has
    /// not cached the continent title, or if no pack is loaded.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        if (!isActive || txtContinentTitle == null || PackManager.pack == null)
        {
            Debug.Log("Something is NULL, CANCEL!!!");
            return;
        }

        // Forcing paused to true first makes GameUnpaused get past SetPaused's same-state check,
        // so the pause panel fades out, avatars are undarkened and UIManagerCast is told the game
        // is unpaused.
        paused = true;
        GameUnpaused();

        toggleInfoTimer = toggleInfoDelay;

        news.Enter();
        if (PackManager.pack != null)
        {
            // The continent-claimed title is filled once per game from the pack's continent copy;
            // SetupContinentClaimed only changes the name line below it.
            txtContinentTitle.text = string.Format(Data.copy.ui_game_castAnnouncement_continentClaimed.copy, Data.copy[PackManager.pack.copyContinent].copy);
        }
        // Stays false until the online countdown in IGetReady completes.
        gameStarted = false;
    }

    /// <summary>
    /// Clears the avatar of every seat, including unused ones, and of the announcement portrait.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        for (int i = 0; i < players.Length; i++)
        {
            players[i].ClearAvatar();
        }
        announcementPlayer.ClearAvatar();
    }
    #endregion ENTER & EXIT

    #region UPDATE
    /// <summary>
    /// Spins the pause glow while paused; otherwise runs the shared info toggle on unscaled time,
    /// so it keeps cycling even when the time scale is zero.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (paused)
        {
            pauseGlow.Rotate(Vector3.forward, glowRotationSpeed);
        }
        else
        {
            // swap avatar and percentage
            toggleInfoTimer -= Time.unscaledDeltaTime;
            if (toggleInfoTimer <= 0)
            {
                toggleInfoTimer = toggleInfoDelay;

                GamePlayerCast.showInfoPercent = !GamePlayerCast.showInfoPercent;
                // Only seats used by the current game are refreshed, defeated ones included, since
                // the bound is GameManager.players.Length.
                for (int i = 0; i < GameManager.players.Length; i++)
                {
                    players[i].UpdateDisplayedInfo();
                }
            }
        }
    }
    #endregion UPDATE

    #region GET READY
    /// <summary>
    /// Starts the get-ready overlay, hides every in-game panel and the stats block, and schedules
    /// each panel to come back after the same wait the countdown uses.
    /// </summary>
    public void ShowGetReadySequence()
    {
        isShowingGetReady = true;
        bkgGetReady.gameObject.SetActive(true);
        bkgGetReady.GetComponent<CanvasGroup>().alpha = 1f;

        int waitSeconds = (isOnline) ? 10 : 5;
        for (int i = 0; i < GameManager.players.Length; ++i)
        {
            players[i].Hide();
            // A for-loop variable is shared by every iteration in C#, so the copy is what lets
            // each delayed callback refresh its own panel rather than the last index.
            var idx = i;
            DOVirtual.DelayedCall(waitSeconds, () => { players[idx].UpdatePlayerInfo(GameManager.game.player == players[idx].player, false); });
        }

        trActiveStats.gameObject.SetActive(false);
        // The stats block stays hidden until IGetReady calls BuildInActiveInfo at the end of
        // either branch.
        Main.CoroutineStart(IGetReady(waitSeconds));
    }
    /// <summary>
    /// Plays the get-ready sequence; the online branch shows a real-time countdown from
    /// countSeconds and enables the stats only after it, while the offline branch just holds the
    /// portraits briefly and fades out.
    /// </summary>
    System.Collections.IEnumerator IGetReady(int countSeconds)
    {
        Image getReadyBackground = Get<Image>("bkgGetReady/Background");
        Ticker timerTicker = Get<Ticker>("bkgGetReady/groupCountdown/bkgTimer");
        RectTransform trGroupCountdown = Get<RectTransform>("bkgGetReady/groupCountdown");
        TextMeshProUGUI getReadyText = Get<TextMeshProUGUI>("bkgGetReady/groupCountdown/txtTitle");
        // Seats past the game's player count are set up with null and get no pop-in.
        for (var i = 0; i < GameManager.PLAYERS_MAX; ++i)
        {
            if (GameManager.players.Length <= i)
            {
                getReadyPlayers[i].Setup(null);
            }
            else
            {
                getReadyPlayers[i].Setup(GameManager.players[i]);
                getReadyPlayers[i].PlayPopin(DAvatar.AvatarAnimationType.popup);
            }
        }
        if (isOnline)
        {
            getReadyBackground.SetAlpha(1f);
            timerTicker.gameObject.SetActive(true);
            getReadyText.text = Data.copy.ui_game_annoucement_getReadyStartsInChromecast.copy;

            // The ticker runs over 0 to 10 and first shows countSeconds, before the group appears
            // two real seconds later.
            timerTicker.Init(0, 10);
            timerTicker.SetValue(countSeconds);
            yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(2));
            trGroupCountdown.gameObject.SetActive(true);
            // With countSeconds 10 the coroutine waits 2 + 10 + 4 = 16 seconds before switching to
            // the starting text, the same delay at which the portraits pop out.
            DOVirtual.DelayedCall(16, () =>
            {
                for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
                {
                    getReadyPlayers[i].PlayPopout();
                }

            });
            // Shows each remaining second for one real second, from countSeconds down to 1, then 0
            // once the loop ends.
            for (int i = countSeconds; i > 0; i--)
            {
                timerTicker.SetValue(i);
                yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1));
            }

            timerTicker.SetValue(0);
            timerTicker.gameObject.SetActive(false);
            getReadyText.text = Data.copy.ui_game_annoucement_getReadyValidating.copy;
            yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(4));
            getReadyText.text = Data.copy.ui_game_annoucement_getReadyStarting.copy;
            yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(2));
            // Clears the get-ready flag and marks the game started before the stats and panels are
            // rebuilt and the overlay fades out over half a second.
            isShowingGetReady = false;

            gameStarted = true;
            trActiveStats.gameObject.SetActive(true);
            BuildInActiveInfo();
            UpdatePlayersAfterAnnoucement();
            bkgGetReady.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() =>
            {
                bkgGetReady.gameObject.SetActive(false);
            });
        }
        else
        {
            // Offline, the overlay background is transparent and there is no countdown; portraits
            // pop out at 3 seconds and the overlay fades from 4 seconds on.
            getReadyBackground.SetAlpha(0f);
            getReadyText.text = Data.copy.ui_game_annoucement_getReadyActiveTitle.copy;
            timerTicker.gameObject.SetActive(false);
            DOVirtual.DelayedCall(3, () =>
            {
                for (int i = 0; i < GameManager.PLAYERS_MAX; i++)
                {
                    getReadyPlayers[i].PlayPopout();
                }
            });
            // The stats block is only rebuilt once the fade ends, while the panels are refreshed
            // straight away below.
            bkgGetReady.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetDelay(4).OnComplete(() =>
            {
                bkgGetReady.gameObject.SetActive(false);
                isShowingGetReady = false;
                trActiveStats.gameObject.SetActive(true);
                BuildInActiveInfo();
            });

            UpdatePlayersAfterAnnoucement();
        }
    }

    /// <summary>
    /// Refreshes every in-game panel, telling each whether it belongs to the player whose turn it
    /// is.
    /// </summary>
    void UpdatePlayersAfterAnnoucement()
    {
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            var idx = i;
            players[idx].UpdatePlayerInfo(GameManager.game.player == players[idx].player, false);
        }
    }

    /// <summary>
    /// Rebuilds uiPlayers from the game's players in seat order, clears the remaining seats and
    /// shows the turn timer only when turn time is limited.
    /// </summary>
    public void SetPlayers()
    {
        uiPlayers = new System.Collections.Generic.List<GamePlayerCast>();
        currentPlayer = -1;

        for (int i = 0; i < GameManager.players.Length; i++)
        {
            players[i].Setup(i, GameManager.players[i], false);
            uiPlayers.Add(players[i]);
        }
        for (int i = GameManager.players.Length; i < players.Length; i++)
        {
            players[i].Setup(i, null, false);
        }
        turnTimer.gameObject.SetActive(GameManager.turnTime != GameManager.eTurnTime.unlimited);
    }
    #endregion GET READY

    #region UPDATE INFO
    /// <summary>
    /// Re-lays the panel row when the turn moves to another player or a player was just defeated,
    /// then refreshes panel info, the active percentage and units text and the turn timer.
    /// </summary>
    public void OnUpdateState(bool justDefeated = false)
    {
        bool isFastFoward = GameManager.game.isFastForward;
        if (!isActive) return;

        // Returns when the current game player has no panel in uiPlayers, for example after being
        // removed on defeat.
        int playerIdx = uiPlayers.FindIndex(item => item.player == GameManager.game.player);
        if (playerIdx == -1) return;

        if (playerIdx < players.Length)
        {
            if (currentPlayer != playerIdx || justDefeated)
            {
                currentPlayer = playerIdx;
                AnimateActivePlayerInfo(uiPlayers[currentPlayer].player);

                for (int i = 0; i < uiPlayers.Count; i++)
                {
                    // Rotates the row so the active panel takes slot 0 and the others follow in
                    // turn order: with 4 panels and currentPlayer 2, panels 0 to 3 get slots 2, 3,
                    // 0 and 1.
                    int arrayIndex = i - currentPlayer;
                    if (arrayIndex < 0) arrayIndex += uiPlayers.Count;


                    if (justDefeated)
                        uiPlayers[i].AnimatePanelPositionDefeatedPlayer(arrayIndex);
                    else
                        uiPlayers[i].AnimatePanelPosition(arrayIndex);
                }
            }
        }

        // After a defeat the per-panel info refresh is skipped; only the positions are animated.
        for (int i = 0; i < uiPlayers.Count; i++)
        {
            if (!justDefeated)
                uiPlayers[i].UpdatePlayerInfo(uiPlayers[i].player == GameManager.game.player);
        }

        // Ownership share as a rounded whole percent with a superscript sign in TextMeshPro
        // markup, so 0.374 shows as 37.
        txtActivePercentage.text = Mathf.RoundToInt(UIManager.game.players.GetPlayerCountriesOwnershipPercent(GameManager.game.player) * 100f) + "<sup>%";
        txtActiveUnits.text = UIManager.game.players.GetPlayerTotalUnits(GameManager.game.player).ToString();
        if (GameManager.turnTime != GameManager.eTurnTime.unlimited)
        {
            // Shows the seconds left in the turn, the full turn length minus the time already
            // used.
            turnTimer.SetTime(GameManager.GetTurnTimeSeconds() - GameManager.game.timePassed);
        }

        prevFastFoward = isFastFoward;
    }
    #endregion UPDATE INFO

    #region CC Refresh
    /// <summary>
    /// Rebuilds the panel row in place when a cast connection is made: panels of players owning no
    /// countries are dropped, the rest are reset and snapped to their slots, and the stats block is
    /// rebuilt from nothing.
    /// </summary>
    public void OnChromecastConnected()
    {
        UIManager.game.map.SetCastLabelsVisible(true);
        int playerIdx = uiPlayers.FindIndex(item => item.player == GameManager.game.player);
        // FindIndex returns -1 when the current game player is not in uiPlayers, so the colour is
        // only read when the player is found.
        if (playerIdx != -1) CCrefreshColor = uiPlayers[playerIdx].player.color;

        // Reads the first entry, so uiPlayers has to hold at least one panel here.
        Player appearPlayer = uiPlayers[0].player;
        bool appearPlayerChanged = false;

        // Decrementing j after each removal makes the loop re-read the index the next panel has
        // shifted into, so consecutive players with no countries are all removed.
        for (int j = 0; j < uiPlayers.Count; j++)
        {
            if (uiPlayers[j].player.countriesOwn.Length == 0)
            {
                appearPlayerChanged = true;

                uiPlayers[j].active.SetActive(false);
                uiPlayers[j].inactive.SetActive(false);
                uiPlayers[j].go.SetActive(false);
                uiPlayers[j].isDefeated = true;
                uiPlayers.Remove(uiPlayers[j]);
                j--;
            }
        }

        for (int i = 0; i < uiPlayers.Count; i++)
        {
            uiPlayers[i].Hide();
            uiPlayers[i].active.SetActive(false);
            uiPlayers[i].inactive.SetActive(false);
            uiPlayers[i].SetupAvatar(5);

            if (uiPlayers[i].isActive)
            {
                appearPlayer = uiPlayers[i].player;
                CCrefreshColor = uiPlayers[i].player.color;
            }
        }

        // Looked up again because removals may have moved the current player's index.
        playerIdx = uiPlayers.FindIndex(item => item.player == GameManager.game.player);
        currentPlayer = playerIdx;
        // Panels are snapped without a tween to 175 + 190 * slot, so slot 1 sits at 365, using the
        // same rotation as OnUpdateState.
        for (int i = 0; i < uiPlayers.Count; i++)
        {
            int arrayIndex = i - currentPlayer;
            if (arrayIndex < 0) arrayIndex += uiPlayers.Count;

            uiPlayers[i].rectTransform.anchoredPosition = new Vector2(175 + 190 * arrayIndex, 0);
        }

        // currentPlayer already matches here, so OnUpdateState only refreshes info; zeroing the
        // alpha afterwards makes AnimateActivePlayerInfo take the build-in path.
        OnUpdateState();
        cgActiveStats.alpha = 0;
        if (currentPlayer != -1) AnimateActivePlayerInfo(uiPlayers[currentPlayer].player);
    }
    #endregion

    #region External Methods
    /// <summary>
    /// Plays the animation on the first in-game seat whose player matches and ignores players with
    /// no seat.
    /// </summary>
    public void SetPlayerAnimation(Player p, DAvatar.AvatarAnimationType type)
    {
        if (!isActive) return;
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            if (players[i].player == p)
            {
                players[i].SetPlayerAnimation(type);
                return;
            }
        }
    }

    /// <summary>
    /// Shows the pause panel with the pausing player's name, stripping bold tags from the formatted
    /// copy, and notifies UIManagerCast.
    /// </summary>
    public void GamePaused(Player player)
    {
        if (!isActive) return;
        string txt = Data.copy.ui_game_pause_otherPaused.Vars(player.name);
        txtPaused.text = txt.Replace("<b>", string.Empty).Replace("</b>", string.Empty);
        SetPaused(true);

        UIManagerCast.GamePaused();
    }

    /// <summary>
    /// Hides the pause panel without notifying UIManagerCast, unlike GameUnpaused.
    /// </summary>
    public void Upause()
    {
        if (!isActive) return;
        SetPaused(false);
    }

    /// <summary>
    /// Forwards the fast-forward signal to every seat used by the current game.
    /// </summary>
    public void OnFastForward()
    {
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            players[i].OnFastForward();
        }
    }
    #endregion

    #region INTERNAL BEHAVIOUR
    /// <summary>
    /// Swaps the stats block to a new player: backgrounds slide out and back, and the texts and
    /// icon fade and drop out, take the player's colour and come back in from above.
    /// </summary>
    private void AnimateActivePlayerInfo(Player player)
    {
        if (isCCBuilding)
            return;


        // A hidden block has nothing to swap out, so it is built in from scratch in the player's
        // colour instead.
        if (cgActiveStats.alpha == 0)
        {
            BuildInActiveInfo(player.color);
            return;
        }
        cgActiveStats.alpha = 1;

        bool isFastFoward = GameManager.game.isFastForward;
        // In fast forward the block is hidden outright and no tweens start.
        if (isFastFoward)
        {
            trActiveStats.gameObject.SetActive(false);
            return;
        }
        trActiveStats.gameObject.SetActive(true);

        Color c = player.color;

        // Texts reappear only after the percentage background's delay plus its slide time; with a
        // delay of 0.2 and a duration of 0.3 they wait 0.5 seconds after fading out.
        float fadeInDelay = Data.ani.castActivePercentageTranslate.delay + Data.ani.castActivePercentageTranslate.duration;

        #region UNITS
        // Each background slides left by its own width plus 10 so it leaves the view fully, then
        // slides back to x 0.
        bkgUnits.DOAnchorPos(new Vector2(-bkgUnits.width() - 10, bkgUnits.anchoredPosition.y), Data.ani.castActiveUnitTranslate.duration)
            .SetCurve(Data.ani.castActiveUnitTranslate, "out")
            .OnComplete(() =>
            {
                bkgUnits.DOAnchorPos(new Vector2(0, bkgUnits.anchoredPosition.y), Data.ani.castActiveUnitTranslate.duration)
                    .SetCurve(Data.ani.castActiveUnitTranslate, "in");
            });
        #endregion

        #region PERCENTAGE        
        bkgPercentage.DOAnchorPos(new Vector2(-bkgPercentage.width() - 10, bkgPercentage.anchoredPosition.y), Data.ani.castActivePercentageTranslate.duration)
            .SetCurve(Data.ani.castActivePercentageTranslate, "out")
            .OnComplete(() =>
            {
                bkgPercentage.DOAnchorPos(new Vector2(0, bkgPercentage.anchoredPosition.y), Data.ani.castActivePercentageTranslate.duration)
                    .SetCurve(Data.ani.castActivePercentageTranslate, "in");
            });
        #endregion
        #region FADING
        DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 0, Data.ani.castActiveInfoFade.duration)
            .SetCurve(Data.ani.castActiveInfoFade, "alpha")
            .OnComplete(() =>
            {
                txtActiveUnits.color = new Color(c.r, c.g, c.b, 0);
                DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 1, Data.ani.castActiveInfoFade.duration)
                    .SetCurve(Data.ani.castActiveInfoFade, "alpha")
                    .SetDelay(fadeInDelay);
            });

        DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 0, Data.ani.castActiveInfoFade.duration)
           .SetCurve(Data.ani.castActiveInfoFade, "alpha")
           .OnComplete(() =>
           {
               iconActiveSoldier.color = new Color(c.r, c.g, c.b, 0);
               DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 1, Data.ani.castActiveInfoFade.duration)
                   .SetCurve(Data.ani.castActiveInfoFade, "alpha")
                   .SetDelay(fadeInDelay);
           });

        // The percentage fades out after the translate delay and its text is recomputed while
        // invisible, so the new player's value appears with the fade-in.
        DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 0, Data.ani.castActiveInfoFade.duration)
            .SetCurve(Data.ani.castActiveInfoFade, "alpha")
            .SetDelay(Data.ani.castActivePercentageTranslate.delay)
            .OnComplete(() =>
            {
                txtActivePercentage.color = new Color(c.r, c.g, c.b, 0);
                txtActivePercentage.text = Mathf.RoundToInt(UIManager.game.players.GetPlayerCountriesOwnershipPercent(GameManager.game.player) * 100f) + "<sup>%";
                DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 1, Data.ani.castActiveInfoFade.duration)
                    .SetCurve(Data.ani.castActiveInfoFade, "alpha")
                    .SetDelay(fadeInDelay);
            });
        #endregion

        #region Slide Position
        RectTransform trActiveUnits = Get<RectTransform>("activeStats/unitContainer");
        // Snapping to the rest position first keeps repeated turn changes from drifting; the text
        // drops down by dropDistance, jumps to dropDistance above rest and slides down into place.
        trActiveUnits.anchoredPosition = unitRestPos;
        Vector2 unitsTargetPos = trActiveUnits.anchoredPosition;
        trActiveUnits.DOAnchorPos(new Vector2(trActiveUnits.anchoredPosition.x, trActiveUnits.anchoredPosition.y - dropDistance), Data.ani.castActiveInfoFade.duration)
                .SetCurve(Data.ani.castActiveInfoFade, "outY")
                .OnComplete(() =>
                {
                    trActiveUnits.anchoredPosition = new Vector2(trActiveUnits.anchoredPosition.x, unitsTargetPos.y + dropDistance);
                    trActiveUnits.DOAnchorPos(unitsTargetPos, Data.ani.castActiveInfoFade.duration)
                        .SetCurve(Data.ani.castActiveInfoFade, "inY")
                        .SetDelay(fadeInDelay);
                });

        RectTransform trActivePercentage = txtActivePercentage.rectTransform;
        trActivePercentage.anchoredPosition = percentRestPos;
        Vector2 percentageTargetPos = trActivePercentage.anchoredPosition;
        trActivePercentage.DOAnchorPos(new Vector2(trActivePercentage.anchoredPosition.x, trActivePercentage.anchoredPosition.y - dropDistance), Data.ani.castActiveInfoFade.duration)
                .SetCurve(Data.ani.castActiveInfoFade, "outY")
                .SetDelay(Data.ani.castActivePercentageTranslate.delay)
                .OnComplete(() =>
                {
                    trActivePercentage.anchoredPosition = new Vector2(trActivePercentage.anchoredPosition.x, percentageTargetPos.y + dropDistance);
                    trActivePercentage.DOAnchorPos(percentageTargetPos, Data.ani.castActiveInfoFade.duration)
                        .SetCurve(Data.ani.castActiveInfoFade, "inY")
                        .SetDelay(fadeInDelay);
                });
        #endregion
    }

    /// <summary>
    /// Builds the stats block in the current game player's colour.
    /// </summary>
    private void BuildInActiveInfo()
    {
        int playerIdx = uiPlayers.FindIndex(item => item.player == GameManager.game.player);
        Color c = GameManager.game.player.color;
        BuildInActiveInfo(c);
    }

    /// <summary>
    /// Shows the stats block from nothing: backgrounds start off the left edge and slide in, texts
    /// start transparent in the given colour and dropDistance above rest, then fade and slide in
    /// after the percentage translate delay plus its duration.
    /// </summary>
    private void BuildInActiveInfo(Color color)
    {
        if (isCCBuilding)
            return;

        cgActiveStats.alpha = 1;

        float delay = Data.ani.castActivePercentageTranslate.delay + Data.ani.castActivePercentageTranslate.duration;

        #region UNITS
        bkgUnits.anchoredPosition = new Vector2(-bkgUnits.width() - 10, bkgUnits.anchoredPosition.y);
        bkgUnits.DOAnchorPos(new Vector2(0, bkgUnits.anchoredPosition.y), Data.ani.castActiveUnitTranslate.duration)
           .SetCurve(Data.ani.castActiveUnitTranslate, "in");
        #endregion

        #region PERCENTAGE        
        bkgPercentage.anchoredPosition = new Vector2(-bkgPercentage.width() - 10, bkgPercentage.anchoredPosition.y);
        bkgPercentage.DOAnchorPos(new Vector2(0, bkgPercentage.anchoredPosition.y), Data.ani.castActivePercentageTranslate.duration)
            .SetCurve(Data.ani.castActivePercentageTranslate, "in");
        #endregion

        #region FADING
        txtActiveUnits.color = new Color(color.r, color.g, color.b, 0);
        DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 1, Data.ani.castActiveInfoFade.duration)
            .SetCurve(Data.ani.castActiveInfoFade, "alpha")
            .SetDelay(delay);

        iconActiveSoldier.color = new Color(color.r, color.g, color.b, 0);
        DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 1, Data.ani.castActiveInfoFade.duration)
            .SetCurve(Data.ani.castActiveInfoFade, "alpha")
            .SetDelay(delay);

        txtActivePercentage.color = new Color(color.r, color.g, color.b, 0);
        txtActivePercentage.text = Mathf.RoundToInt(UIManager.game.players.GetPlayerCountriesOwnershipPercent(GameManager.game.player) * 100f) + "<sup>%";
        DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 1, Data.ani.castActiveInfoFade.duration)
            .SetCurve(Data.ani.castActiveInfoFade, "alpha")
            .SetDelay(delay);
        #endregion

        #region Slide Position

        RectTransform trActiveUnits = Get<RectTransform>("activeStats/unitContainer");
        trActiveUnits.anchoredPosition = unitRestPos;
        Vector2 unitsTargetPos = trActiveUnits.anchoredPosition;
        trActiveUnits.anchoredPosition = new Vector2(trActiveUnits.anchoredPosition.x, unitsTargetPos.y + dropDistance);
        trActiveUnits.DOAnchorPos(unitsTargetPos, Data.ani.castActiveInfoFade.duration)
                .SetCurve(Data.ani.castActiveInfoFade, "inY")
                .SetDelay(delay);

        RectTransform trActivePercentage = txtActivePercentage.rectTransform;
        trActivePercentage.anchoredPosition = percentRestPos;
        Vector2 percentageTargetPos = trActivePercentage.anchoredPosition;
        trActivePercentage.anchoredPosition = new Vector2(trActivePercentage.anchoredPosition.x, percentageTargetPos.y + dropDistance);
        trActivePercentage.DOAnchorPos(percentageTargetPos, Data.ani.castActiveInfoFade.duration)
                .SetCurve(Data.ani.castActiveInfoFade, "inY")
                .SetDelay(delay);
        #endregion
    }

    /// <summary>
    /// Hides the stats block through its canvas group alpha, which also makes the next
    /// AnimateActivePlayerInfo use the build-in path.
    /// </summary>
    private void HideActiveInfo()
    {
        cgActiveStats.alpha = 0;
    }
    #endregion

    #region Units Received
    /// <summary>
    /// Shows the units-received panel for duration seconds of unscaled time, tinted by the colour
    /// index, then fades it and the background out; nothing is shown in fast forward.
    /// </summary>
    public void SetupUnitsReceived(float duration, string units, string received, string details, int idxColor)
    {
        if (GameManager.game.isFastForward) return;
        UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
        UIManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, true);
        RectTransform groupUnits = Get<RectTransform>(cgTroopAnnouncement.gameObject, "groupUnitsReceived");
        Image imgRing = Get<Image>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/imgRing");
        TextMeshProUGUI txtUnits = Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtUnits");
        TextMeshProUGUI txtTitle = Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtTitle");
        TextMeshProUGUI txtDetails = Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtDetails");
        Image imgHeader = Get<Image>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/imgHeader");

        Config.SetSpriteColor(imgHeader, idxColor);
        Config.SetSpriteColor(imgRing, idxColor);

        txtUnits.text = units;
        txtTitle.text = received;
        txtTitle.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(idxColor));
        txtDetails.text = details;

        // Canvases are updated first so the details text has its laid-out size before the panel
        // height is derived from it.
        Canvas.ForceUpdateCanvases();
        // Height is the details height plus its distance below the top plus 287: details 120 tall
        // at y -300 give 120 + 300 + 287 = 707.
        groupUnits.sizeDelta = new Vector2(groupUnits.sizeDelta.x, txtDetails.rectTransform.sizeDelta.y + -txtDetails.rectTransform.anchoredPosition.y + 287f);

        cgAnnounceBG.DOFade(1, Data.ani.trayOpen.duration);
        cgTroopAnnouncement.DOFade(1, Data.ani.trayOpen.duration);
        DOVirtual.DelayedCall(duration, () =>
        {
            cgTroopAnnouncement.DOFade(0, Data.ani.trayClose.duration).OnComplete(() =>
            {
                UIManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, false);
            });

            cgAnnounceBG.DOFade(0, Data.ani.trayClose.duration).OnComplete(() =>
            {
                UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
            });
        }, true);
    }
    #endregion

    #region Pause    
    /// <summary>
    /// Hides the pause panel and notifies UIManagerCast; Enter calls it to start each game
    /// unpaused.
    /// </summary>
    public void GameUnpaused()
    {
        SetPaused(false);

        UIManagerCast.GameUnpaused();
    }

    /// <summary>
    /// Fades the pause panel in or out with the tray open or close timings and darkens or restores
    /// every seat's avatar; a request matching the current state does nothing.
    /// </summary>
    private void SetPaused(bool paused)
    {
        if (this.paused == paused) return;
        this.paused = paused;

        DataTypes.Ani ani = (paused) ? Data.ani.trayOpen : Data.ani.trayClose;
        if (bkgTween != null) bkgTween.Kill();
        if (paused)
        {
            for (int i = 0; i < players.Length; i++)
            {
                players[i].DarkenAvatar(true);
            }
            pauseBkg.gameObject.SetActive(true);
            bkgTween = pauseBkg.DOFade(1, ani.duration)
            .SetCurve(ani, "noVerticalFade");
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                players[i].DarkenAvatar(false);
            }
            // The panel is only deactivated once the fade-out completes, so a pause arriving
            // mid-fade kills this tween and the panel stays active.
            bkgTween = pauseBkg.DOFade(0, ani.duration)
            .SetCurve(ani, "noVerticalFade").OnComplete(
                () => pauseBkg.gameObject.SetActive(false)
                );
        }
    }
    #endregion

    #region Emoji
    /// <summary>
    /// Players flagged in ignoredPlayers by idxPlayer, and players with no panel in uiPlayers, get
    /// no emoji.
    /// </summary>
    public void SetPlayerEmoji(Player player, int emojiIndex)
    {
        if (!isActive) return;
        if (UIManager.game.players.ignoredPlayers[player.idxPlayer])
            return;

        int idx = uiPlayers.FindIndex(item => item.player == player);
        if (idx != -1) uiPlayers[idx].ShowEmoji(emojiIndex);
    }
    #endregion

    #region POPUP
    /// <summary>
    /// Shows the popup on the first panel in uiPlayers belonging to the player; defeated players
    /// are no longer in the list and get none.
    /// </summary>
    public void SetPlayerPopupMessage(Player player, string message)
    {
        foreach (var p in uiPlayers)
        {
            if (p.player == player)
            {
                p.ShowPopup(message);
                break;
            }
        }
    }
    #endregion POPUP

    #region MOVE UNITS
    /// <summary>
    /// Flies a troop icon in the mover's colour from the source label to the destination in half a
    /// second, hiding the destination label until it lands; skipped outside the game state and in
    /// fast forward.
    /// </summary>
    public void MoveUnits(Country from, Country to)
    {
        if (UIManager.current.state != BaseScreen.eState.game) return;
        if (GameManager.game.isFastForward) return;

        to.labelCast.ForceVisible(false);
        troopAnim.gameObject.SetActive(true);
        Image img = troopAnim.GetComponentInChildren<Image>();
        TextMeshProUGUI txt = troopAnim.GetComponentInChildren<TextMeshProUGUI>();
        if (txt != null) txt.text = string.Empty;
        if (img != null)
        {
            img.sprite = PackManager.map.spriteTroop;
            Config.SetSpriteColor(img, from.player.idxColor);

            troopAnim.anchoredPosition = from.labelCast.img.rectTransform.anchoredPosition;
            Vector3 endPos = to.labelCast.img.rectTransform.anchoredPosition;
            // When both countries have a mirror, the end point is the mirror's viewport position
            // mapped into canvas units from the centre: viewport x 0.75 on a 1920-wide canvas
            // gives 1440 - 960 = 480.
            if (from.mirrorCountry != null && to.mirrorCountry != null)
            {
                var sizeDelta = canvas.GetComponent<RectTransform>();
                Vector3 screenPoint = UIManagerCast.camera.WorldToViewportPoint(to.mirrorCountry.position);
                Vector2 worldObject_ScreenPosition = new Vector2((screenPoint.x * sizeDelta.sizeDelta.x) - (sizeDelta.sizeDelta.x * 0.5f), (screenPoint.y * sizeDelta.sizeDelta.y) - (sizeDelta.sizeDelta.y * 0.5f));
                endPos = worldObject_ScreenPosition;
            }
            troopAnim.DOAnchorPos(endPos, 0.5f)
                .OnComplete(() =>
                {
                    to.labelCast.ForceVisible(true);
                    troopAnim.gameObject.SetActive(false);
                });
        }
    }
    #endregion

    #region Announcements
    /// <summary>
    /// The text is shown at full alpha at once and cleared after duration seconds of unscaled time
    /// rather than faded.
    /// </summary>
    private void ShowAnnouncementText(string txt, float duration = 0.5f)
    {
        if (announceTextTween != null) announceTextTween.Kill(true);
        cgAnnouncementTxt.alpha = 1;
        txtAnnouncement.text = txt;
        DOVirtual.DelayedCall(duration, () => { txtAnnouncement.text = string.Empty; }, true);
    }
    /// <summary>
    /// Fades the announcement text group from full alpha to zero over duration.
    /// </summary>
    private void HideAnnouncementText(float duration)
    {
        cgAnnouncementTxt.alpha = 1;
        cgAnnouncementTxt.DOFade(0, duration);
    }

    /// <summary>
    /// Marks the player's seat defeated and removes it from uiPlayers before re-laying the row,
    /// then shows the defeated portrait and title for duration seconds; the lose animation starts
    /// at 1.25 seconds.
    /// </summary>
    public void SetupPlayerDefeated(Player player, float duration)
    {
        Debug.Log("UiC PlayerDefated: " + player.name);
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].player == player)
            {
                players[i].PlayerDefeated();
                uiPlayers.Remove(players[i]);
            }
        }

        OnUpdateState(true);

        // This announcement does not check announcementActive, but setting it makes card and
        // continent announcements skip until the background has faded out.
        announcementActive = true;
        ShowCharacter(player, DAvatar.AvatarAnimationType.popup);
        UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
        cgAnnounceBG.DOFade(1, Data.ani.trayOpen.duration);

        cgContinentClaimed.alpha = 0;
        ShowAnnouncementText(Data.copy.ui_game_annoucement_defeatedTitle.copy, duration);

        DOVirtual.DelayedCall(1.250f, () =>
        {
            announcementPlayer.PlayAnimation(DAvatar.AvatarAnimationType.lose, 0f);
        });
        DOVirtual.DelayedCall(duration, () =>
        {
            cgAnnounceBG.DOFade(0, Data.ani.trayClose.duration).OnComplete(() =>
            {
                trAnnouncementPlayer.gameObject.SetActive(false);
                announcementActive = false;
                UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
            });
        }, true);
    }

    /// <summary>
    /// Loads the player into the announcement portrait and pops it in with the given animation.
    /// </summary>
    private void ShowCharacter(Player player, DAvatar.AvatarAnimationType animation = DAvatar.AvatarAnimationType.popup)
    {
        announcementPlayer.Setup(player);
        announcementPlayer.PlayPopin(animation);
    }

    private void HideCharacter()
    {
        if (announcementPlayer.gameObject.activeSelf) return;
        announcementPlayer.PlayPopout();
    }


    /// <summary>
    /// Stacks up to five cards in the middle of the screen and then flies them, one by one, either
    /// to the card target for seized cards or to the current player's inactive card slot; skipped
    /// while another announcement is active.
    /// </summary>
    public void SetupCardsReceived(GameAnnouncementCall call, string title)
    {
        if (announcementActive) return;

        announcementActive = true;

        UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
        cgAnnounceBG.alpha = 1;
        cgCards.alpha = 1;

        var cardLimit = call.countCards;
        // Seven cards show five images while the first card's label still reads 7.
        var cardCount = Mathf.Min(call.countCards, 5);
        if (cards.Length > 0 && cards[0].GetComponentInChildren<TextMeshProUGUI>() != null)
        {
            cards[0].GetComponentInChildren<TextMeshProUGUI>().text = cardLimit.ToString();
        }

        ShowAnnouncementText(title, 3);

        RectTransform cardTarget = Get<RectTransform>(cgCards.gameObject, "cardTarget");

        cgAnnounceBG.DOFade(1, Data.ani.trayOpen.duration);

        // The panel receiving seized cards is the first seat marked active, falling back to seat
        // 0.
        var activePlayer = players[0];

        for (var idx = 0; idx < players.Length; ++idx)
        {
            if (players[idx].isActive)
            {
                activePlayer = players[idx];
                break;
            }
        }

        for (var i = 0; i < cards.Length; ++i)
        {
            var currentCard = cards[i];

            if (i < cardCount)
            {
                currentCard.GetComponent<CanvasGroup>().alpha = 1;
                UIManager.SetUiGameObjectActive(currentCard.gameObject, true);
                currentCard.localPosition = new Vector2(0, -500);
                currentCard.localScale = new Vector3(1f, 0, 1f);
                currentCard.GetComponent<Image>().color = Color.white;

                // Each card rises from y -500 with a flat vertical scale to 20 units below the
                // previous one and tilts 3 degrees more, with pop-ins staggered by
                // cardPopIn.delay.
                currentCard.DOLocalMove(Vector3.zero - i * new Vector3(0, 20f, 0), Data.ani.cardPopIn.duration)
                    .SetCurve(Data.ani.cardPopIn, "y")
                    .SetDelay(Data.ani.cardPopIn.delay * i);
                currentCard.DOScaleY(1f, Data.ani.cardPopIn.duration)
                    .SetCurve(Data.ani.cardPopIn, "scale")
                    .SetDelay(Data.ani.cardPopIn.delay * i);
                currentCard.DOLocalRotate(new Vector3(0, 0, -3.0f * i), Data.ani.cardPopIn.duration, RotateMode.FastBeyond360)
                    .SetCurve(Data.ani.cardPopIn, "rot");

                // Later cards get fewer pop-out delays, so they leave first: with 3 cards, card 0
                // waits for 3 pop-out delays, card 1 for 2 and card 2 for 1, on top of the shared
                // pop-in time.
                float part2Delay = Data.ani.cardPopIn.duration
                    + Data.ani.cardPopOut.delay * (cardCount - i)
                    + Data.ani.cardPopIn.delay * cardCount
                    + part2DelayAdd;

                if (call.type == GameAnnouncement.eType.cardsSeized || call.type == GameAnnouncement.eType.cardsSeizedLimit)
                {
                    var originalLocalPos = cardTarget.localPosition;

                    currentCard.DOScale(Vector3.one * part2FinalScale, Data.ani.cardPopOut.duration)
                        .SetCurve(Data.ani.cardPopOut, "scale")
                        .SetDelay(part2Delay);
                    currentCard.DOLocalMove(originalLocalPos, Data.ani.cardPopOut.duration)
                        .SetCurve(Data.ani.cardPopOut, "translate")
                        .SetDelay(part2Delay)
                        .OnComplete(() =>
                        {
                            activePlayer.UpdateActiveCards();
                            currentCard.GetComponent<CanvasGroup>().alpha = 0;
                        });

                    // Only the first card schedules closing the announcement, and it leaves last,
                    // so the close comes after every card has moved.
                    if (i == 0)
                    {
                        DOVirtual.DelayedCall(part2Delay + Data.ani.cardPopOut.duration + Data.ani.cardPopOut.delay, () =>
                        {
                            HideAnnouncementText(Data.ani.cardPopOut.duration);
                            announcementActive = false;

                            UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
                        }, true);
                    }
                }
                else
                {
                    var idx = uiPlayers.FindIndex(item => item.player == GameManager.game.player);

                    // Cards to a player without a panel in uiPlayers are stacked but never flown
                    // away or closed.
                    if (idx >= 0 && idx < uiPlayers.Count)
                    {
                        uiPlayers[idx].cardBonusIncoming = true;

                        var inactiveCardTarget = uiPlayers[idx].inactiveCardTarget;
                        var inactiveCardParent = inactiveCardTarget.parent;
                        bool closesAnnouncement = i == 0;
                        // The target position is read only after
                        // castPanelShiftVerticalDown.duration; reparenting the target under
                        // cgCards for that read gives its anchoredPosition in the cards' own
                        // space, and it is put back straight away.
                        DOVirtual.DelayedCall(Data.ani.castPanelShiftVerticalDown.duration, () =>
                        {
                            inactiveCardTarget.SetParent(cgCards.transform);

                            var targetPos = uiPlayers[idx].inactiveCardTarget.anchoredPosition;

                            inactiveCardTarget.SetParent(inactiveCardParent);

                            currentCard.DOScale(Vector3.one * part2FinalScale, Data.ani.cardPopOut.duration)
                                .SetCurve(Data.ani.cardPopOut, "scale")
                                .SetDelay(part2Delay);
                            currentCard.DOAnchorPos(targetPos, Data.ani.cardPopOut.duration)
                                .SetCurve(Data.ani.cardPopOut, "translate")
                                .SetDelay(part2Delay)
                                .OnComplete(() =>
                                {
                                    uiPlayers[idx].UpdateInactiveCards();
                                    uiPlayers[idx].cardBonusIncoming = false;
                                    currentCard.GetComponent<CanvasGroup>().alpha = 0;
                                });

                            // Only the first card, which leaves last, closes the announcement.
                            if (closesAnnouncement)
                            DOVirtual.DelayedCall(part2Delay + Data.ani.cardPopOut.duration + Data.ani.cardPopOut.delay, () =>
                            {
                                HideAnnouncementText(Data.ani.cardFadeOut.duration);
                                announcementActive = false;
                                UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
                            }, true);
                        }, true);


                    }
                }
            }
            else
            {
                // Unused card slots stay transparent.
                currentCard.GetComponent<CanvasGroup>().alpha = 0;
            }
        }
    }

    /// <summary>
    /// Shows the claimed-continent panel in the owner's colour for 3.5 seconds of unscaled time;
    /// skipped during get-ready, during another announcement, or when the owner is an AI in fast
    /// forward.
    /// </summary>
    public void SetupContinentClaimed(string continentName, Player owner)
    {
        if (isShowingGetReady || announcementActive || (owner.isAi && owner.ai.time.isFastForward))
            return;

        announcementActive = true;
        UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
        txtContinentName.text = continentName;
        txtContinentName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(owner.idxColor));
        Config.SetSpriteColor(imgContinentBG, owner.idxColor);
        cgAnnounceBG.DOFade(1, Data.ani.trayOpen.duration);
        cgContinentClaimed.alpha = 1;

        DOVirtual.DelayedCall(3.5f, () =>
        {
            cgAnnounceBG.DOFade(0, Data.ani.trayClose.duration);
            cgContinentClaimed.alpha = 0;
            announcementActive = false;
            UIManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
        }, true);
    }
    #endregion
}
