/*
 * Runs the in-game overlay: a row of up to six player panels, an active-player stats block
 * (territory percentage and unit count), a pause veil, a get-ready countdown and timed
 * announcements for troops, cards, defeats and claimed continents. Init must run first. It clones
 * the player0 and ringPlayer0 templates into six slots and caches every child it later animates.
 * Enter then resets the pause state and the info timer. Game code calls OnUpdateState on each
 * state change, which reorders the panels so the current player sits first and refreshes the
 * stats. Card and continent announcements share one background group and skip while
 * announcementActive is set; the defeat announcement sets that flag but does not check it. Most
 * timing runs on DOTween tweens and delayed calls; Update only spins the pause glow or flips the
 * panels' displayed info.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using pony;
using pony.Tools;
using TMPro;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Plugins;

public class UiC_game : UiC
{
	//-------------- PUBLIC VARS --------------------------
	public GameObject bgVignette;
	public GameObject bgGlow;
	public CmpNews news;
	/// <summary>
	/// Players still in the game, in seating order. Defeated or countryless players are removed
	/// from this list, while the fixed players array keeps all six slots.
	/// </summary>
	public List <UiCGamePlayersUi> uiPlayers;	//List of currently active players

	/// <summary>
	/// Six fixed slots, built once in Init. Only the first GameManager.players.Length slots hold
	/// real players; SetPlayers sets up the rest with an index only.
	/// </summary>
	private UiCGamePlayersUi[] players = new UiCGamePlayersUi[6];
	/// <summary>
	/// Portrait rings for the get-ready screen, one per slot. Slots with no player receive
	/// Setup(null) in IGetReady.
	/// </summary>
	private UiC_Game_PortraitPlayer[] getReadyPlayers = new UiC_Game_PortraitPlayer[6];

	/// <summary>
	/// Degrees added to the pause glow on each frame while paused, so the spin speed depends on the
	/// frame rate.
	/// </summary>
	private float glowRotationSpeed = -0.125f;

	/// <summary>
	/// Index into uiPlayers of the player whose turn is shown. SetPlayers resets it to -1, so the
	/// next OnUpdateState always reorders the panels.
	/// </summary>
	private int currentPlayer;
	private int currentPlayerColor;
	
	/// <summary>
	/// Seconds of unscaled time between flips of UiCGamePlayersUi.showInfoPercent in Update.
	/// </summary>
	const float toggleInfoDelay = 8;
	
	private TextMeshProUGUI txtActivePercentage;
	private TextMeshProUGUI txtActiveUnits;
	private Image iconActiveSoldier;

	public bool gameStarted = false; 

	// Variables available to UiC_Game_Timer
	protected float dropDistance = 25;
	/// <summary>
	/// Extra seconds added to the second-stage delay of each card in SetupCardsReceived.
	/// </summary>
	public float part2DelayAdd = 0.2f;
	/// <summary>
	/// Scale each card shrinks to while it flies to its target.
	/// </summary>
	public float part2FinalScale = 0.35f;

	/// <summary>
	/// Lets SetPaused ignore repeated calls with the same value. Enter sets this to true first so
	/// that GameUnpaused actually runs the fade-out.
	/// </summary>
	private bool paused = false;
	private CanvasGroup pauseBkg;
	private TextMeshProUGUI txtPaused;
	private Transform pauseGlow;
	/// <summary>
	/// The current fade of the pause veil. It is killed before a new fade starts, so an unpause
	/// fade's OnComplete cannot deactivate a veil that was just shown again.
	/// </summary>
	private Tweener bkgTween;
	private float toggleInfoTimer;

	private UiC_game_timer turnTimer;


	[HideInInspector]	//Cast version
	public Transform unitsContainer;

	/// <summary>
	/// When true, AnimateActivePlayerInfo and both BuildInActiveInfo overloads return at once.
	/// </summary>
	private bool isCCBuilding = false;
	private bool CCrefresh = false;
	/// <summary>
	/// Colour of the active player, captured in OnChromecastConnected.
	/// </summary>
	private Color CCrefreshColor;

	private RectTransform bkgUnits;
	private RectTransform bkgPercentage;

	/// <summary>
	/// Layout positions captured in Init. Each animation restarts from these, rather than from
	/// wherever an interrupted tween left the element.
	/// </summary>
	private Vector3 percentRestPos;
	private Vector3 unitRestPos;
	private Vector3 soliderRestPos;

	private RectTransform bkgGetReady;
	private RectTransform troopAnim;
	public bool fastForwardTurn = false;

	/// <summary>
	/// Fast-forward flag as read at the start of the latest OnUpdateState call that passed its
	/// isActive check.
	/// </summary>
	public bool prevFastFoward = false;
	
	/// <summary>
	/// True while the get-ready screen runs. SetupContinentClaimed does nothing while it is set.
	/// </summary>
	public bool isShowingGetReady = false; 

	private RectTransform trActiveStats;
	private CanvasGroup cgActiveStats;

	// TroopAnnouncement
	private CanvasGroup cgTroopAnnouncement;

	// Anouncements
	private CanvasGroup cgAnnounceBG;
	private RectTransform announceGlow;
	
	private RectTransform trAnnouncementPlayer;
	private UiC_Game_PortraitPlayer announcementPlayer;

	private CanvasGroup cgAnnouncementTxt;
	private TextMeshProUGUI txtAnnouncement;
	private Vector3 txtRestPos;

	private CanvasGroup cgContinentClaimed;
	private Image imgContinentBG;
	private TextMeshProUGUI txtContinentTitle;
	private TextMeshProUGUI txtContinentName;
	
	/// <summary>
	/// The five card images imgCard0 to imgCard4. At most five cards animate, whatever the count
	/// received.
	/// </summary>
	private RectTransform[] cards;
	private CanvasGroup cgCards;

	/// <summary>
	/// Set while a card, defeat or continent announcement is on screen.
	/// </summary>
	private bool announcementActive = false;
	private Tweener announceTextTween;

	/// <summary>
	/// Registers this controller with the base class for the game state.
	/// </summary>
	public UiC_game () : base (eState.game)
	{
		// Create a new view controller.
	}

	/// <summary>
	/// Online games show a numeric countdown in IGetReady; local games use a fixed-length fade
	/// instead.
	/// </summary>
	bool isOnline
	{
		get {return Config.SetupIsOnline;}
	}
	
	public override void Init ()
	{
		base.Init ();

		// player0 serves as the template. Slot 0 uses it directly, and slots 1 to 5 are clones
		// placed under the same parent.
		GameObject oPlayer = this.transform.Find ("player0").gameObject; ;
		GameObject ringPlayer = Ui_BaseCore.Get<RectTransform>(gameObject, "bkgGetReady/groupPlayers/ringPlayer0").gameObject; 
		for (int i=0; i<6; ++i)
		{
			GameObject oPlayerCurrent;
			GameObject ringPlayerCurrent;
			if (i == 0)
			{
				oPlayerCurrent = oPlayer;
				ringPlayerCurrent = ringPlayer;
			}else{
				oPlayerCurrent = (GameObject) Instantiate (oPlayer, oPlayer.transform.position, Quaternion.identity);
				oPlayerCurrent.transform.SetParent (oPlayer.transform.parent);
				// Each clone takes the template's sibling index, so it is inserted just before the
				// template in draw order rather than at the end of the parent.
				oPlayerCurrent.transform.SetSiblingIndex (oPlayer.transform.GetSiblingIndex());

				ringPlayerCurrent = (GameObject) Instantiate (ringPlayer, ringPlayer.transform.position, Quaternion.identity);
				ringPlayerCurrent.transform.SetParent (ringPlayer.transform.parent);
			}
			oPlayerCurrent.transform.localScale = Vector3.one;
			// Panels sit 205 units apart starting at x = 125, so slot 0 is at 125 and slot 5 is at
			// 125 + 205 * 5 = 1150.
			oPlayerCurrent.GetComponent<RectTransform>().anchoredPosition = new Vector2 (125+205*i,0);
			players[i] = new UiCGamePlayersUi (oPlayerCurrent);

			//get ready player
			ringPlayerCurrent.transform.localScale = Vector3.one;
			getReadyPlayers[i] = new UiC_Game_PortraitPlayer (ringPlayerCurrent);
		}

		// All rings start hidden. IGetReady later sets them up and pops in the rings of real
		// players.
		for(int i = 0; i < 6; ++i)
		{
			getReadyPlayers[i].gameObject.SetActive(false);
		}

		txtActivePercentage = Get <TextMeshProUGUI>("activeStats/txtPercentage");
		txtActiveUnits = Get <TextMeshProUGUI>("activeStats/unitContainer/txtUnits");
		iconActiveSoldier = Get <Image>("activeStats/unitContainer/iconSoldier");

		//Pause
		pauseBkg = Get <CanvasGroup>("module_paused");
		// Moving the pause veil last among its siblings draws it above them.
		pauseBkg.GetComponent<RectTransform>().SetAsLastSibling();
		txtPaused = Get <TextMeshProUGUI>("module_paused/panel/txtPaused");
		pauseGlow = Get <Transform>("module_paused/panel/glow");
		pauseBkg.gameObject.SetActive (false);

		//Turn progress
		turnTimer = Get <UiC_game_timer>("bgTimer");

		//Unit container
		unitsContainer = Get <Transform>("UnitsContainer");

		bkgPercentage = Get<RectTransform>("activeStats/bkgPercentage");
		bkgUnits = Get<RectTransform>("activeStats/bkgUnits");

		// These rest positions are read before any animation has moved the elements.
		percentRestPos = txtActivePercentage.rectTransform.anchoredPosition;
		unitRestPos = Get<RectTransform>("activeStats/unitContainer").anchoredPosition;

		// Reset View
		bkgGetReady = Get<RectTransform>("bkgGetReady");
		bkgGetReady.gameObject.SetActive(false);

		trActiveStats = Get<RectTransform>("activeStats");
		cgActiveStats = trActiveStats.GetComponent<CanvasGroup>();

		troopAnim = Get<RectTransform>("AnimTroop");
		troopAnim.gameObject.SetActive(false);

		// TroopAnnouncement
		cgTroopAnnouncement = Get<CanvasGroup>("troopAnnouncement");
		cgTroopAnnouncement.alpha = 0;

		// Announcement
		cgAnnounceBG = Get<CanvasGroup>("bkgAnnouncement");
		cgAnnounceBG.alpha = 0;

		trAnnouncementPlayer = Get<RectTransform>("bkgAnnouncement/playerPortrait");
		announcementPlayer = new UiC_Game_PortraitPlayer(trAnnouncementPlayer.gameObject);
		trAnnouncementPlayer.gameObject.SetActive(false);

		txtAnnouncement = Get<TextMeshProUGUI>(cgAnnounceBG.gameObject, "txtTitle");
		// The announcement title has its own CanvasGroup, so it can fade separately from the
		// shared background.
		cgAnnouncementTxt = txtAnnouncement.GetComponent<CanvasGroup>();
		txtAnnouncement.text = String.Empty;
		txtRestPos = txtAnnouncement.rectTransform.anchoredPosition;

		cgCards = Get<CanvasGroup>(cgAnnounceBG.gameObject, "groupCards");
		cards = new RectTransform[5];
		for( int i = 0; i < 5; ++i)
		{
			cards[i] = Get<RectTransform>(cgCards.gameObject, "imgCard" + i);
		}
		cgCards.alpha = 0;

		//ContinentClaimed
		cgContinentClaimed = Get<CanvasGroup>(cgAnnounceBG.gameObject, "continentClaimed");
		txtContinentTitle = Get<TextMeshProUGUI>(cgContinentClaimed.gameObject, "txtTitle");
		imgContinentBG = Get<Image>(cgContinentClaimed.gameObject, "bkgPanel");
		txtContinentName = Get<TextMeshProUGUI>(imgContinentBG.gameObject, "txtContinent");
		cgContinentClaimed.alpha = 0;

		// Both background effects are fetched from the hierarchy here, replacing whatever the
		// public fields held before.
		bgVignette = Get<Transform>(cgAnnounceBG.gameObject, "vignette").gameObject;
		bgVignette.SetActive(false);

		bgGlow = Get<Transform>(cgAnnounceBG.gameObject, "glow").gameObject;
		bgGlow.SetActive(false);

		news = Ui_BaseCore.Get<CmpNews>(gameObject, "newsMessage");
		news.Init();
		
		// The shared background and the troop group start inactive. They are switched on only
		// while an announcement runs.
		UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
		UiManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, false);
	}

	public override void Enter ()
	{
		base.Enter ();
	
		// Returns early, with no state reset, if the view is inactive, Init has not cached the
		// continent title, or no pack is loaded.
		if(isActive == false || txtContinentTitle == null || PackManager.pack == null)
		{
			Debug.Log("Something is NULL, CANCEL!!!");
			return;
		}

		//Start paused and unpause below
		paused = true;
		// Because paused was just forced to true, SetPaused(false) passes its equality guard and
		// hides the veil; GameUnpaused also calls UiChromecast.GameUnpaused.
		GameUnpaused ();

		toggleInfoTimer = toggleInfoDelay;

		news.Enter();

		if(PackManager.pack != null)
		{
			// The continent-claimed title is formatted once per Enter, inserting the pack's
			// continent copy text into the template.
			txtContinentTitle.text = String.Format(Data.copy.ui_game_castAnnouncement_continentClaimed.copy, Data.copy[PackManager.pack.copyContinent].copy);
		}

		// Only the online countdown in IGetReady sets this back to true.
		gameStarted = false;
	}
	public override void Exit ()
	{
		base.Exit ();

		//Always do this, because if we exit the player UI has been destroyed and will never be cleared
		for (int i = 0; i < players.Length; ++i)
		{
			players[i].ClearAvatar();
		}

		announcementPlayer.ClearAvatar();
	}

	protected override void Update ()
	{
		base.Update ();

		if (paused)
			pauseGlow.Rotate (Vector3.forward, glowRotationSpeed);
		else
		{
			//Shift displayed info during gameplay
			toggleInfoTimer -= Time.unscaledDeltaTime;
			if (toggleInfoTimer <= 0)
			{
				toggleInfoTimer = toggleInfoDelay;
				// showInfoPercent is static, so a single flip switches the display mode of every
				// panel; only the slots of real players are then refreshed.
				UiCGamePlayersUi.showInfoPercent = !UiCGamePlayersUi.showInfoPercent;
				for (int i = 0; i < GameManager.players.Length; ++i)
					players[i].UpdateDisplayedInfo();
			}
		}
    }

	public void ShowGetReadySequence()
	{
		isShowingGetReady = true;
		// Shows the get-ready screen, hides every real player's panel and the stats block, then
		// runs a five-second IGetReady. Each panel refreshes itself from its own delayed call five
		// seconds later.
		bkgGetReady.gameObject.SetActive (true);
		bkgGetReady.GetComponent < CanvasGroup>().alpha = 1;

		for(int i=0; i < GameManager.players.Length; ++i)
		{
			players[i].Hide();
			// idx copies the loop variable, so each lambda refers to its own slot.
			int idx = i;
			DOVirtual.DelayedCall(5, () => {
				players[idx].UpdatePlayerInfo (GameManager.game.player == players[idx].player);
			});
		}

		trActiveStats.gameObject.SetActive (false);

		Main.CoroutineStart (IGetReady (5));
	}

	private IEnumerator IGetReady (int countSeconds)
	{
		CmpTicker timerTicker = Get<CmpTicker>("bkgGetReady/groupCountdown/bkgTimer");

		RectTransform trGroupCountdown = Get<RectTransform> ("bkgGetReady/groupCountdown");
		TextMeshProUGUI getReadyText = Get<TextMeshProUGUI>("bkgGetReady/groupCountdown/txtTitle");

		for(int i = 0; i < 6; ++i)
		{
			// Slots beyond the player count are set up empty and get no pop-in.
			if(GameManager.players.Length <= i)
			{
				//empty player
				getReadyPlayers[i].Setup(null);
			}else
			{
				getReadyPlayers[i].Setup(GameManager.players[i]);
				getReadyPlayers[i].PlayPopin(DAvatar.AvatarAnimationType.popup, .3f);	
			}
		}

		// Online timeline: a two-second lead-in, then the countdown appears and the rings pop out
		// four seconds later. The game is marked started after the last tick, and the screen then
		// fades over 0.5 seconds.
		if (isOnline) 
		{
			timerTicker.gameObject.SetActive(true);
			getReadyText.text = "Get ready! Game starts in";
			timerTicker.Init (0, 10);
			timerTicker.SetValue(countSeconds);

			// Start After 2 Seconds
			yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds (2.0f));
			trGroupCountdown.gameObject.SetActive (true);
			
			DOVirtual.DelayedCall(4f, ()=> {
				for(int i = 0; i < 6; ++i)
				{
					getReadyPlayers[i].PlayPopout();
				}
			});

			// With countSeconds 5 the ticker shows 5, 4, 3, 2, 1 one real second apart, so the
			// countdown ends about seven seconds after the coroutine began, counting the lead-in.
			for (int i = countSeconds; i > 0; i--) 
			{
				timerTicker.SetValue(i);
				yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds (1.0f));
			}

			timerTicker.SetValue (0);
			isShowingGetReady = false;
			gameStarted = true;

			trActiveStats.gameObject.SetActive(true);
			BuildInActiveInfo ();

			UpdatePlayersAfterAnnoucement();

			bkgGetReady.GetComponent<CanvasGroup>().DOFade (0f,0.5f).OnComplete(() =>{
				bkgGetReady.gameObject.SetActive (false);
			});
		}
		else
		{
			// Local games show no ticker. The rings pop out after 3 seconds, and the screen fades
			// over 0.5 seconds after a 4-second delay, then restores the stats block.
			getReadyText.text = "Get ready";
			timerTicker.gameObject.SetActive(false);
			
			DOVirtual.DelayedCall(3, ()=> {
				for(int i = 0; i < 6; ++i)
				{
					getReadyPlayers[i].PlayPopout();
				}
			});

			bkgGetReady.GetComponent<CanvasGroup>().DOFade (0f,0.5f).SetDelay(4f).OnComplete(() =>{
				bkgGetReady.gameObject.SetActive (false);
				isShowingGetReady = false;
				
				trActiveStats.gameObject.SetActive(true);
				BuildInActiveInfo ();
			});

			// On this path panels update at once, before the fade; the online path updates them
			// only after the countdown.
			UpdatePlayersAfterAnnoucement ();
		}
	}

	private void UpdatePlayersAfterAnnoucement()
	{
		// Make sure the players play the correct animations at the end of the annoucement
		for (int i = 0; i < GameManager.players.Length; ++i) 
		{
			int playerIndex = i;
			players [playerIndex].UpdatePlayerInfo (GameManager.game.player == players [playerIndex].player);
		}
	}
	
	public void SetPlayers ()
	{
		// Rebuilds uiPlayers from GameManager.players in order. Each slot is set up with its index
		// and its player.
		uiPlayers = new List <UiCGamePlayersUi>();
		currentPlayer = -1;
		for (int i = 0; i < GameManager.players.Length; i++)
		{
			players[i].Setup (i, GameManager.players [i]);
			uiPlayers.Add(players[i]);
		}
        
		for (int i = GameManager.players.Length; i < players.Length; i++)
			players[i].Setup (i);

		//Turn timer
		turnTimer.gameObject.SetActive (GameManager.turnTime != GameManager.eTurnTime.unlimited);
    }
	
	public void OnUpdateState (bool justDefeated = false)
	{
		// Read before the isActive check, so prevFastFoward is stored only when the update goes
		// through.
		bool fastForward = GameManager.game.isFastForward;
        
		if (!isActive)
            return;

		//Don't change player colors if the game UI is still active at the end of the game
		int i = uiPlayers.FindIndex (item => item.player == GameManager.game.player);
		// If the player whose turn it is is not in uiPlayers, for example after being removed,
		// nothing is refreshed.
		if (i == -1)
			return;
		
		if (i < players.Length)
		{
			// The panels move only when the turn passes to a different player, or after a defeat
			// has shortened the list.
			if (currentPlayer != i || justDefeated)
			{
				currentPlayer = i;
				AnimateActivePlayerInfo (uiPlayers[currentPlayer].player);

				for (int j = 0; j < uiPlayers.Count; j++)
				{
					// Each panel's slot is its distance after the current player, wrapping around.
					// With 4 players and currentPlayer 2, panels 0 to 3 get slots 2, 3, 0 and 1.
					// The variable i is reused here as that slot.
					i = (j-currentPlayer);
					if (i < 0)
						i = i + uiPlayers.Count;

					if (justDefeated)
					{
						uiPlayers [j].AnimatePanelPositionDefeatedPlayer (i);
					}
					else
					{
						uiPlayers [j].AnimatePanelPosition (i);
					}
				}
			}
		}

		for (int j = 0; j < uiPlayers.Count; j++)
		{
			// After a defeat the panels are only repositioned, and their info is not refreshed.
			if(!justDefeated) uiPlayers[j].UpdatePlayerInfo (uiPlayers[j].player == GameManager.game.player);
		}
		
		// The ownership fraction is shown as a rounded percentage: 0.374 becomes 37, followed by a
		// superscript percent sign.
		txtActivePercentage.text = Mathf.RoundToInt (UiManager.game.players.GetPlayerCountriesOwnershipPercent (GameManager.game.player) * 100) +"<sup>%";
		txtActiveUnits.text = UiManager.game.players.GetPlayerTotalUnits (GameManager.game.player).ToString ();

		//Time bar
		if (GameManager.turnTime != GameManager.eTurnTime.unlimited)  turnTimer.SetTime (GameManager.turnTimeSeconds - GameManager.game.timePassed);

		prevFastFoward = fastForward;
	}

	public void OnChromecastConnected()
	{
		UiManager.game.map.SetCastLabelsVisible(true);
		
		//Change from arrows to avatars
		int i = uiPlayers.FindIndex (item => item.player == GameManager.game.player);
		// The colour is taken here only while the active player is still listed.
		if (i != -1)
			CCrefreshColor = uiPlayers[i].player.color;

	    // uiPlayers must hold at least one entry here, because its first element is read before
	    // any check.
	    Player activePlayerAvatar = uiPlayers [0].player;
        bool removedPlayer = false;
		for (int j = 0; j < uiPlayers.Count; ++j)
		{
			// Players who own no countries are hidden and removed. Decrementing j keeps the loop
			// on the same index, because Remove shifts the later entries down.
			if (uiPlayers [j].player.countriesOwn.Length == 0)
			{
                removedPlayer = true;
				//Player without countries, hide it from the info cards
				uiPlayers[j].active.SetActive (false);
				uiPlayers[j].inactive.SetActive (false);
				uiPlayers[j].go.SetActive(false);
				uiPlayers[j].isDefeated = true;
				uiPlayers.Remove (uiPlayers[j]);
				--j;
			}
		}

		for (int j = 0; j < uiPlayers.Count; j++)
		{
			// Every remaining panel is hidden, with both its active and inactive states switched
			// off, before SetupAvatar(5) rebuilds it; the activePlayerAvatar local is kept up to
			// date but is not read later.
			uiPlayers [j].Hide();
			uiPlayers[j].active.SetActive (false);
			uiPlayers[j].inactive.SetActive (false);
			uiPlayers[j].SetupAvatar(5);
			if(uiPlayers[j].isActive)
			{
				activePlayerAvatar = uiPlayers[j].player;
				CCrefreshColor = uiPlayers[j].player.color;
			}
		}

		int idx = uiPlayers.FindIndex (item => item.player == GameManager.game.player);
		currentPlayer = idx;
		// Uses the same wrap-around ordering as OnUpdateState but places panels instantly, at x =
		// 175 + 190 * slot, so slot 0 is at 175 and slot 3 at 745.
		for (int j = 0; j < uiPlayers.Count; j++)
		{
			idx = (j-currentPlayer);
			if (idx < 0) idx = idx + uiPlayers.Count;
            uiPlayers [j].rectTransform.anchoredPosition = new Vector2(175+190*idx,0);
		}

		
		// currentPlayer already matches the index OnUpdateState finds, so that call refreshes
		// panel info and text without re-animating positions.
		OnUpdateState();
		
		// fix the other tiles animations
		cgActiveStats.alpha = 0;
		// With alpha at 0, AnimateActivePlayerInfo takes its build-in branch and slides the stats
		// in fresh, instead of swapping them out and back in.
		if (currentPlayer >= 0)
			AnimateActivePlayerInfo (uiPlayers[currentPlayer].player);
	}
	
	public void SetPlayerAnimation (Player p, DAvatar.AvatarAnimationType type)
	{
        if (!isActive)
            return;
        
		// Searches only the slots of real players. The first slot whose player matches gets the
		// animation.
		for (int i = 0; i < GameManager.players.Length; i++)
		{
			if (players[i].player == p)
			{
				players[i].SetPlayerAnimation (type);
				return;
			}
		}
	}
	
	public void GamePaused (Player player)
	{
        if (!isActive)
            return;
		
		// Builds the message from the pausing player's name and strips the bold tags, then shows
		// the veil and notifies the cast receiver.
		string txt2 = Data.copy.ui_game_pause_otherPaused.Vars(player.name);
		txtPaused.text = txt2.Replace("<b>", String.Empty).Replace("</b>", String.Empty);
			
		SetPaused (true);
		
		UiChromecast.GamePaused();
		
	}
	
	public void Upause ()
	{
        if (!isActive)
            return;

        // Unlike GameUnpaused, this does not call UiChromecast.
        SetPaused (false);
	}

	public void OnFastForward ()
	{
		for (int i = 0; i < GameManager.players.Length; i++)
			players[i].OnFastForward ();
	}

	// Move element away from screen DropUp
	private void AnimateActivePlayerInfo (Player player)
	{

		// Swaps the active stats block over to a new player.
		if (isCCBuilding) return;

		// A hidden block (alpha 0) is built in from scratch. Otherwise the current values animate
		// out and come back in the new player's colour.
		if (cgActiveStats.alpha == 0)
		{
			BuildInActiveInfo(player.color);
		}
		else
		{


			cgActiveStats.alpha = 1;

			bool ff = GameManager.game.isFastForward;
			// In fast-forward the block is simply hidden, and no tweens are started.
			if (ff)
			{
				trActiveStats.gameObject.SetActive(false);
				return;
			}
			else
			{
				trActiveStats.gameObject.SetActive(true);
			}

			var activeColor = player.color;
			// Values reappear only after the percentage background finishes its move. With a delay
			// of 0.1 and a duration of 0.3, fade-ins wait 0.4 seconds after each fade-out ends.
			float fadeInDelay = Data.ani.castActivePercentageTranslate.delay + Data.ani.castActivePercentageTranslate.duration;


			// Each background slides left off screen by its own width plus 10 units, then slides
			// back to x = 0 when that tween completes.
			bkgUnits.DOAnchorPos(new Vector2(-bkgUnits.width() - 10.0f, bkgUnits.anchoredPosition.y),
					Data.ani.castActiveUnitTranslate.duration)
				.SetCurve(Data.ani.castActiveUnitTranslate, "out")
				.OnComplete(() =>
				{

					bkgUnits.DOAnchorPos(new Vector2(0, bkgUnits.anchoredPosition.y),
						Data.ani.castActiveUnitTranslate.duration)
						.SetCurve(Data.ani.castActiveUnitTranslate, "in");
				});

			bkgPercentage.DOAnchorPos(new Vector2(-bkgPercentage.width() - 10.0f, bkgPercentage.anchoredPosition.y),
					Data.ani.castActivePercentageTranslate.duration)
				.SetCurve(Data.ani.castActivePercentageTranslate, "out")
				.OnComplete(() =>
				{

					bkgPercentage.DOAnchorPos(new Vector2(0, bkgPercentage.anchoredPosition.y),
						Data.ani.castActivePercentageTranslate.duration)
						.SetCurve(Data.ani.castActivePercentageTranslate, "in");
				});

			DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 0, Data.ani.castActiveInfoFade.duration)
				.SetCurve(Data.ani.castActiveInfoFade, "alpha")
				.OnComplete(() =>
				{
					// The colour is swapped while the text is invisible, so it fades back in with
					// the new player's colour.
					txtActiveUnits.color = new Color(activeColor.r, activeColor.g, activeColor.b, 0);
					DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 1, Data.ani.castActiveInfoFade.duration)
						.SetCurve(Data.ani.castActiveInfoFade, "alpha")
						.SetDelay(fadeInDelay);
				});

			DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 0, Data.ani.castActiveInfoFade.duration)
				.SetCurve(Data.ani.castActiveInfoFade, "alpha")
				.OnComplete(() =>
				{
					iconActiveSoldier.color = new Color(activeColor.r, activeColor.g, activeColor.b, 0);
					DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 1, Data.ani.castActiveInfoFade.duration)
						.SetCurve(Data.ani.castActiveInfoFade, "alpha")
						.SetDelay(fadeInDelay);
				});

			DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 0, Data.ani.castActiveInfoFade.duration)
				.SetCurve(Data.ani.castActiveInfoFade, "alpha")
				.SetDelay(Data.ani.castActivePercentageTranslate.delay)
				.OnComplete(() =>
				{
					txtActivePercentage.color = new Color(activeColor.r, activeColor.g, activeColor.b, 0);
					// The percentage is rewritten only while hidden, so the old value is never
					// shown in the new colour.
					txtActivePercentage.text = Mathf.RoundToInt(UiManager.game.players.GetPlayerCountriesOwnershipPercent(GameManager.game.player) * 100) + "<sup>%";
					DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 1, Data.ani.castActiveInfoFade.duration)
						.SetCurve(Data.ani.castActiveInfoFade, "alpha")
						.SetDelay(fadeInDelay);
				});

			RectTransform trActiveUnits = Get<RectTransform>("activeStats/unitContainer");
			// Resetting to the rest position first stops an interrupted earlier animation from
			// shifting the base position.
			trActiveUnits.anchoredPosition = unitRestPos;

			Vector2 unitsTargetPos = trActiveUnits.anchoredPosition;

			// The value drops by dropDistance (25 units), jumps to 25 above rest, then falls back
			// to rest, so it appears to pass through from top to bottom.
			trActiveUnits.DOAnchorPos(new Vector2(trActiveUnits.anchoredPosition.x, trActiveUnits.anchoredPosition.y - dropDistance),
				Data.ani.castActiveInfoFade.duration)
				.SetCurve(Data.ani.castActiveInfoFade, "outY")
				.OnComplete(() =>
			   {
				   trActiveUnits.anchoredPosition = new Vector2(trActiveUnits.anchoredPosition.x, unitsTargetPos.y + dropDistance);

				   trActiveUnits.DOAnchorPos(unitsTargetPos,
				   Data.ani.castActiveInfoFade.duration)
				   .SetCurve(Data.ani.castActiveInfoFade, "inY")
				   .SetDelay(fadeInDelay);
			   });


			RectTransform trActivePercentage = txtActivePercentage.rectTransform;
			trActivePercentage.anchoredPosition = percentRestPos;

			Vector2 percentageTargetPos = trActivePercentage.anchoredPosition;

			trActivePercentage.DOAnchorPos(new Vector2(trActivePercentage.anchoredPosition.x, trActivePercentage.anchoredPosition.y - dropDistance),
				Data.ani.castActiveInfoFade.duration)
				.SetCurve(Data.ani.castActiveInfoFade, "outY")
				.SetDelay(Data.ani.castActivePercentageTranslate.delay)
				.OnComplete(() =>
			   {
				   trActivePercentage.anchoredPosition = new Vector2(trActivePercentage.anchoredPosition.x, percentageTargetPos.y + dropDistance);

				   trActivePercentage.DOAnchorPos(percentageTargetPos,
				   Data.ani.castActiveInfoFade.duration)
				   .SetCurve(Data.ani.castActiveInfoFade, "inY")
				   .SetDelay(fadeInDelay);
			   });

		}
	}


	/// <summary>
	/// Show the turn score info belonging to the player settings, coming from the bottom
	/// </summary>
	private void BuildInActiveInfo()
	{

		int idxActive = uiPlayers.FindIndex(item => item.player == GameManager.game.player);

		// Uses the colour of the player whose turn it is.
		Color activeColor = GameManager.game.player.color;

		BuildInActiveInfo(activeColor);
	}

	/// <summary>
	/// Show the turn score info belonging to the player settings, coming from the bottom
	/// </summary>
	private void BuildInActiveInfo(Color color)
	{
		if (isCCBuilding)
		{
			return;
		}

		// The group is made visible at once, while each piece inside starts invisible and fades in
		// on its own.
		cgActiveStats.alpha = 1;
		float fadeInDelay = Data.ani.castActivePercentageTranslate.delay + Data.ani.castActivePercentageTranslate.duration;
		
		// Backgrounds start off screen to the left and slide in, with no slide-out stage.
		bkgUnits.anchoredPosition = new Vector2(-bkgUnits.width() - 10.0f, bkgUnits.anchoredPosition.y);
		bkgUnits.DOAnchorPos(new Vector2(0, bkgUnits.anchoredPosition.y),
				Data.ani.castActiveUnitTranslate.duration)
			.SetCurve(Data.ani.castActiveUnitTranslate, "in");
		
		bkgPercentage.anchoredPosition = new Vector2(-bkgPercentage.width() - 10.0f, bkgPercentage.anchoredPosition.y);
		bkgPercentage.DOAnchorPos(new Vector2(0, bkgPercentage.anchoredPosition.y),
				Data.ani.castActivePercentageTranslate.duration)
			.SetCurve(Data.ani.castActivePercentageTranslate, "in");
		
		txtActiveUnits.color = new Color(color.r, color.g, color.b, 0);
		DOTween.ToAlpha(() => txtActiveUnits.color, x => txtActiveUnits.color = x, 1, Data.ani.castActiveInfoFade.duration)
			.SetCurve(Data.ani.castActiveInfoFade, "alpha")
			.SetDelay(fadeInDelay);
		
		iconActiveSoldier.color = new Color(color.r, color.g, color.b, 0);
		DOTween.ToAlpha(() => iconActiveSoldier.color, x => iconActiveSoldier.color = x, 1, Data.ani.castActiveInfoFade.duration)
			.SetCurve(Data.ani.castActiveInfoFade, "alpha")
			.SetDelay(fadeInDelay);

		txtActivePercentage.color = new Color(color.r, color.g, color.b, 0);
		txtActivePercentage.text = Mathf.RoundToInt(UiManager.game.players.GetPlayerCountriesOwnershipPercent(GameManager.game.player) * 100) + "<sup>%";
		DOTween.ToAlpha(() => txtActivePercentage.color, x => txtActivePercentage.color = x, 1, Data.ani.castActiveInfoFade.duration)
			.SetCurve(Data.ani.castActiveInfoFade, "alpha")
			.SetDelay(fadeInDelay);

		RectTransform trActiveUnits = Get<RectTransform>("activeStats/unitContainer");
		trActiveUnits.anchoredPosition = unitRestPos;
		Vector2 unitsTargetPos = trActiveUnits.anchoredPosition;

		// Values start dropDistance above their rest position and fall into place after
		// fadeInDelay.
		trActiveUnits.anchoredPosition = new Vector2(trActiveUnits.anchoredPosition.x, unitsTargetPos.y + dropDistance);
		trActiveUnits.DOAnchorPos(unitsTargetPos,
				Data.ani.castActiveInfoFade.duration)
			.SetCurve(Data.ani.castActiveInfoFade, "inY")
			.SetDelay(fadeInDelay);

		RectTransform trActivePercentage = txtActivePercentage.rectTransform;
		trActivePercentage.anchoredPosition = percentRestPos;
		Vector2 percentageTargetPos = trActivePercentage.anchoredPosition;

		trActivePercentage.anchoredPosition = new Vector2(trActivePercentage.anchoredPosition.x, percentageTargetPos.y + dropDistance);
		trActivePercentage.DOAnchorPos(percentageTargetPos,
				Data.ani.castActiveInfoFade.duration)
			.SetCurve(Data.ani.castActiveInfoFade, "inY")
			.SetDelay(fadeInDelay);
	}
	
	/// <summary>
	/// Hide the turn score info belonging to the player settings
	/// </summary>
	private void HideActiveInfo ()
	{
		// Setting alpha to 0 also makes the next AnimateActivePlayerInfo build the block in from
		// scratch.
		cgActiveStats.alpha = 0;
	}


	public void SetupUnitsReceived(float duration, string units, string received, string details, int idxColor)
	{
		// No troop announcement appears while the game is fast-forwarding.
		if(GameManager.game.isFastForward)
		{
			return;
		}

		UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
		UiManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, true);

		RectTransform groupTroops = UiC.Get<RectTransform>(cgTroopAnnouncement.gameObject, "groupUnitsReceived");
		
		Image imgHeader = UiC.Get<Image>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/imgHeader");
		Image imgRing = UiC.Get<Image>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/imgRing");
		
		TextMeshProUGUI txtUnits = UiC.Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtUnits");
		TextMeshProUGUI txtHeader = UiC.Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtTitle");
		TextMeshProUGUI txtDetails = UiC.Get<TextMeshProUGUI>(cgTroopAnnouncement.gameObject, "groupUnitsReceived/txtDetails");
		
		// The header and ring sprites are chosen by the colour index appended to the asset name.
		imgHeader.sprite = Assets.Get<Sprite>("game_panel_top_" + idxColor);
		imgRing.sprite = Assets.Get<Sprite>("game_ring_needle_" + idxColor);
		
		txtUnits.text = units;
		txtHeader.text = received;
		txtHeader.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(idxColor));
		
		txtDetails.text = details;

		// Forcing a canvas update makes the details text report its laid-out height before the
		// group is sized.
		Canvas.ForceUpdateCanvases();
		// Group height is the details height, plus its downward offset, plus 287. With a height of
		// 120 and an anchored y of -60, that gives 120 + 60 + 287 = 467.
		groupTroops.sizeDelta = new Vector2(groupTroops.sizeDelta.x, txtDetails.rectTransform.sizeDelta.y +
			-txtDetails.rectTransform.anchoredPosition.y +287 );
		
		cgAnnounceBG.DOFade(1f, Data.ani.trayOpen.duration);
		cgTroopAnnouncement.DOFade(1f, Data.ani.trayOpen.duration);
		
		// After duration seconds both groups fade out, and each is switched off when its fade
		// completes. The final true is the ignoreTimeScale flag of DOVirtual.DelayedCall.
		DOVirtual.DelayedCall(duration, () =>
			{
				cgTroopAnnouncement.DOFade(0f, Data.ani.trayClose.duration)
					.OnComplete(() =>
						{
							UiManager.SetUiGameObjectActive(cgTroopAnnouncement.gameObject, false);
						});
				
				cgAnnounceBG.DOFade(0f, Data.ani.trayClose.duration)
					.OnComplete(() =>
						{
							UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
						});
			}, true);
		
	}

	//NOTE: PlayPanel now handles player & screen pauses
	public void GameUnpaused ()
	{
		// Notifies the cast receiver every time, even when the view was already unpaused.
		SetPaused (false);
		
		UiChromecast.GameUnpaused ();
	}
	
	private void SetPaused (bool paused)
	{
		// A repeated call with the same state does nothing, so no tween is restarted.
		if (this.paused == paused)
			return;

        this.paused = paused;

		
		// The tray-open timing is used when pausing and the tray-close timing when unpausing.
		DataTypes.Ani ani = paused ? Data.ani.trayOpen : Data.ani.trayClose;
		if (bkgTween != null)
			bkgTween.Kill ();
		
		if (paused)
		{
			// Darkens all six slots, empty ones included.
			for (int i = 0; i < players.Length; ++i)
				players[i].DarkenAvatar (true);
				
			pauseBkg.gameObject.SetActive (true);
			bkgTween = pauseBkg.DOFade (1, ani.duration)
				.SetCurve (ani, "noVerticalFade");
		}
		else
		{
			for (int i = 0; i < players.Length; ++i)
					players[i].DarkenAvatar (false);
			
			// The veil object is deactivated only when its fade-out completes.
			bkgTween = pauseBkg.DOFade (0, ani.duration)
				.SetCurve (ani, "noVerticalFade")
				.OnComplete (() => pauseBkg.gameObject.SetActive (false));
		}
	}

	public void SetPlayerEmoji (Player player, int emojiIndex)
	{
		if (!isActive)
			return;
		
		// Emojis from players flagged in ignoredPlayers, indexed by idxPlayer, are dropped.
		if (UiManager.game.players.ignoredPlayers[player.idxPlayer])
			return;
		
		int i = uiPlayers.FindIndex (item => item.player == player);
		if (i != -1)
			uiPlayers [i].ShowEmoji (emojiIndex);
	}
	
	public void SetPlayerPopupMessage (Player player, string message)
	{
		// Only players still in uiPlayers can show a popup, and the first match wins.
		foreach (UiCGamePlayersUi ret in uiPlayers)
		{
			if (ret.player == player)
			{
				ret.ShowPopup (message);
				break;
			}
		}
	}
	
	public void MoveUnits (CmpCountry from, CmpCountry to)
	{
		// Skipped when another UI state is current or the game is fast-forwarding.
		if (UiManager.current.state != Ui.eState.game) return;

		if (GameManager.game.isFastForward) return;
		
		// The destination label is hidden during the flight and shown again when the troop icon
		// lands.
		to.labelCast.ForceVisible(false);
		troopAnim.gameObject.SetActive (true);
		Image img = troopAnim.GetComponentInChildren <Image>();
		TextMeshProUGUI txt = troopAnim.GetComponentInChildren <TextMeshProUGUI>();
		
		if (txt != null)
			txt.text = String.Empty;
		
		if (img != null)
		{
			// The icon sprite is picked by the colour index of the moving player, and the flight
			// starts at the source label.
			img.sprite = PackManager.map.spriteTroops [from.player.idxColor];
			troopAnim.anchoredPosition = from.labelCast.img.rectTransform.anchoredPosition;
			
			// Position Calculation
			Vector3 target = to.labelCast.img.rectTransform.anchoredPosition;
			
			// calculate new cast label position if mirroring is on
			if(from.mirrorCountry != null && to.mirrorCountry != null)
			{
				// With mirroring, the target is recomputed from the cast camera's viewport
				// position of the mirrored country, mapped to canvas units centred on the middle.
				// Viewport (0.75, 0.5) on a 1920 by 1080 canvas gives (480, 0).
				RectTransform rtt = canvas.GetComponent<RectTransform>();
				Vector3 pos = UiChromecast.camera.WorldToViewportPoint(to.mirrorCountry.position);
				Vector2 WorldObject_ScreenPosition=new Vector2(
					((pos.x * rtt.sizeDelta.x) - (rtt.sizeDelta.x * 0.5f)),
					((pos.y * rtt.sizeDelta.y) - (rtt.sizeDelta.y * 0.5f)));
				target = WorldObject_ScreenPosition;
			}
			
            // The flight lasts 0.5 seconds.
            troopAnim.DOAnchorPos(target, 0.5f)
				.OnComplete (() =>
				             {
					to.labelCast.ForceVisible(true);
					troopAnim.gameObject.SetActive (false);
				});
		}
	}

	private void ShowAnnouncementText(string txt, float duration = .5f)
	{
		if(announceTextTween != null)
		{
			announceTextTween.Kill(true);
		}
		// The text is cleared after duration seconds, but the CanvasGroup is left at alpha 1.
		cgAnnouncementTxt.alpha = 1;
		txtAnnouncement.text = txt;
		DOVirtual.DelayedCall(duration , ()=>{
			txtAnnouncement.text = String.Empty;
		});
	}
	private void HideAnnouncementText(float duration)
	{
		// Snaps the title to fully visible, then fades it to 0 over duration.
		cgAnnouncementTxt.alpha = 1;
		cgAnnouncementTxt.DOFade(0f, duration);
	}

	public void SetupPlayerDefeated(Player player, float duration)
	{
		Debug.Log("UiC PlayerDefated: " + player.name);

		// The defeated player's panel is removed from uiPlayers but stays in the fixed slots
		// array.
		for( int i = 0; i < players.Length; ++i)
		{
			if(players[i].player == player)
			{
				players[i].PlayerDefeated();
				uiPlayers.Remove(players[i]);
			}
		}
		
		// OnUpdateState(true) re-lays out the remaining panels with the defeated-player animation.
		OnUpdateState(true);
		// Card and continent announcements are skipped until the fade-out below completes.
		announcementActive = true;
		ShowCharacter(player, DAvatar.AvatarAnimationType.popup);
		UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);
		cgAnnounceBG.DOFade(1f, Data.ani.trayOpen.duration);
		cgContinentClaimed.alpha = 0;
		ShowAnnouncementText(Data.copy.ui_game_annoucement_defeatedTitle.copy, duration);
		// About 1.25 seconds in, the portrait switches to the lose animation.
		DOVirtual.DelayedCall(1.25f, ()=>{
			announcementPlayer.PlayAnimation(DAvatar.AvatarAnimationType.lose);
		});

		DOVirtual.DelayedCall(duration, ()=>{
			cgAnnounceBG.DOFade(0f, Data.ani.trayClose.duration)
				.OnComplete(()=>
				{
					trAnnouncementPlayer.gameObject.SetActive(false);
					announcementActive = false;
					UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
				});
		});	
	}

	private void ShowCharacter(Player player ,DAvatar.AvatarAnimationType animation = DAvatar.AvatarAnimationType.popup)
	{
		announcementPlayer.Setup(player);
		announcementPlayer.PlayPopin(animation, .3f);
	}

	private void HideCharacter()
	{
        if (announcementPlayer.gameObject.activeSelf)
            return;
        
		announcementPlayer.PlayPopout ();
	}

	public void SetupCardsReceived(UiModule_annoucementCall call, string title) 
	{
		// A card announcement is dropped, not queued, while another announcement is active.
		if(announcementActive)
		{
			return;
		}
		
		announcementActive = true;

		UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);

		cgAnnounceBG.alpha = 1;
		cgCards.alpha = 1;
		int cardCount = call.countCards;
		// At most five cards animate. With 7 cards received, five are shown, but the first card's
		// label reads 7.
		int cardShow = Mathf.Min(call.countCards, 5);

		if(cards.Length > 0 && cards[0].GetComponentInChildren<TextMeshProUGUI>() != null) 
		{
			cards[0].GetComponentInChildren<TextMeshProUGUI>().text = cardCount.ToString();
		}

		// Shows the title immediately; ShowAnnouncementText clears it after 3 seconds.
		ShowAnnouncementText(title, 3);
		RectTransform cardTarget = UiC.Get<RectTransform>(cgCards.gameObject, "cardTarget");

		cgAnnounceBG.DOFade(1f, Data.ani.trayOpen.duration);

		//find active player
		UiCGamePlayersUi activePlayer = players[0];

		for(int i = 0; i < players.Length; ++i)
		{
			if(players[i].isActive)
			{
				activePlayer = players[i];
				break;
			}
		}

		for(int i = 0; i < cards.Length; ++i)
		{
			RectTransform currentCard = cards[i];
			
			if(i < cardShow) 
			{
				currentCard.GetComponent<CanvasGroup>().alpha = 1f;
				UiManager.SetUiGameObjectActive(currentCard.gameObject, true);

				// Each card starts 500 units below, flattened to zero height.
				currentCard.localPosition = new Vector2(0,-500);
				currentCard.localScale = new Vector3(1,0,1);
				currentCard.GetComponent<Image>().color = Color.white;
				// Card i lands 20 * i units lower and tilted by -3 * i degrees, starting
				// cardPopIn.delay * i later, so the cards fan out in order.
				currentCard.DOLocalMove(Vector3.zero-(float)i * new Vector3(0,20f,0), Data.ani.cardPopIn.duration).SetCurve(Data.ani.cardPopIn, "y").SetDelay(Data.ani.cardPopIn.delay*i);
				currentCard.DOScaleY(1, Data.ani.cardPopIn.duration).SetCurve(Data.ani.cardPopIn, "scale").SetDelay(Data.ani.cardPopIn.delay*i);
				currentCard.DOLocalRotate(new Vector3(0, 0, ((float)-(3 * i))), Data.ani.cardPopIn.duration, RotateMode.FastBeyond360).SetCurve(Data.ani.cardPopIn, "rot");

				// With a pop-in duration of 0.4, a pop-out delay of 0.1, a pop-in delay of 0.05,
				// three cards and part2DelayAdd 0.2, card 0 waits 0.4 + 0.3 + 0.15 + 0.2 = 1.05
				// seconds and card 2 waits 0.85.
				float part2Delay = Data.ani.cardPopIn.duration+Data.ani.cardPopOut.delay*(cardShow-i)+Data.ani.cardPopIn.delay*cardShow+part2DelayAdd;
				// Seized cards fly to the shared card target and update the active player's cards
				// on arrival.
				if(call.type == UiModule_announcement.eType.cardsSeized || call.type == UiModule_announcement.eType.cardsSeizedLimit) 
				{
					Vector3 origPos = cardTarget.localPosition;
					currentCard.DOScale(Vector3.one * part2FinalScale, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "scale").SetDelay(part2Delay);
					currentCard.DOLocalMove(origPos, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "translate").SetDelay(part2Delay).OnComplete(()=>
					                                                                                                                                     {
						activePlayer.UpdateActiveCards();
						currentCard.GetComponent<CanvasGroup>().alpha = 0f;
					});
					// Only the first card, which leaves last, schedules the close, so the panel
					// hides once, after every card has moved.
					if(i == 0)
					{
						DOVirtual.DelayedCall(part2Delay+Data.ani.cardPopOut.duration+Data.ani.cardPopOut.delay, () => 
						                      {
							HideAnnouncementText(Data.ani.cardPopOut.duration);
							announcementActive = false;
						    UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
						}, true);
					}					
				}					
				else
				{
					//cardBonusIncoming
					int playerIndex = uiPlayers.FindIndex(item => item.player == GameManager.game.player);

					if(playerIndex >= 0 && playerIndex < uiPlayers.Count)
					{
						// The flag stays set until this card arrives and the inactive cards are
						// refreshed.
						uiPlayers[playerIndex].cardBonusIncoming = true;

						RectTransform inactiveCardTarget = uiPlayers[playerIndex].inactiveCardTarget;
						Transform inactiveCardParent = inactiveCardTarget.parent;

						// As on the seized path, only card 0 closes the announcement.
						bool closesAnnouncement = (i == 0);
						DOVirtual.DelayedCall(Data.ani.castPanelShiftVerticalDown.duration, () =>
							{
								// Waits for the panel's downward shift to finish. Reparenting
								// under the cards group briefly reads the target's anchored
								// position in that group's space, then puts the target back.
								inactiveCardTarget.SetParent(cgCards.transform);
								Vector2 target = uiPlayers[playerIndex].inactiveCardTarget.anchoredPosition; 
								inactiveCardTarget.SetParent(inactiveCardParent);

								currentCard.DOScale(Vector3.one * part2FinalScale, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "scale").SetDelay(part2Delay);
								currentCard.DOAnchorPos(target, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "translate").SetDelay(part2Delay).OnComplete(()=>
								{
									uiPlayers[playerIndex].UpdateInactiveCards();
									uiPlayers[playerIndex].cardBonusIncoming = false;
									currentCard.GetComponent<CanvasGroup>().alpha = 0f;
								});

								if(closesAnnouncement)
								DOVirtual.DelayedCall(part2Delay+Data.ani.cardPopOut.duration+Data.ani.cardPopOut.delay,
								                      () => 
								                      {
									HideAnnouncementText(Data.ani.cardFadeOut.duration);
									announcementActive = false;
									UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
								}, true);

							}, true);
					}
				}					
			}
			else
			{
				// Cards beyond the shown count stay invisible.
				currentCard.GetComponent<CanvasGroup>().alpha = 0f;
			}			
		}			
	}

	public void SetupContinentClaimed(string continentName, Player owner) 
	{
		// Skipped during the get-ready screen, while another announcement is on screen, or when
		// the owner is an AI that is fast-forwarding.
		if(isShowingGetReady || announcementActive || (owner.isAi && owner.ai.isFastForward))
		{
			return;
		}

		announcementActive = true;

		UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, true);

		txtContinentName.text = continentName;
		txtContinentName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(owner.idxColor));
		imgContinentBG.sprite = Assets.Get<Sprite>("game_panel_bkg_" + owner.idxColor);

		cgAnnounceBG.DOFade(1f, Data.ani.trayOpen.duration);

		cgContinentClaimed.alpha = 1;

		// The announcement closes after 3.5 seconds and clears announcementActive.
		DOVirtual.DelayedCall(3.5f, ()=>
			{
				cgAnnounceBG.DOFade(0f, Data.ani.trayClose.duration);
				cgContinentClaimed.alpha = 0;
				announcementActive = false;
				UiManager.SetUiGameObjectActive(cgAnnounceBG.gameObject, false);
			}, true);
	}
}
