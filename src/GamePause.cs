/*
 * Runs the in-game pause tray: who paused, a summary card per player, and buttons to resume,
 * replay or quit. SetPause is the entry point for pausing and resuming; it opens or closes the
 * tray. The tray callbacks then set or clear GameManager.isPaused, refresh the cards and update
 * the cast overlay. Replay spends tokens, creates a fresh local session with a new ID, and
 * restarts with the same seed and players.
 */
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
* This module manages the pause state of the game
* */
[UsedImplicitly]
public class GamePause : BaseModule
{
	public Player pausedPlayer {get; private set;}

	private GamePauseCard[] _pauseCards;
	private HoverButton _playButton;
	private HoverButton _homeButton;
	private HoverButton _replayButton;
	private RectTransform _glow;
	private TextMeshProUGUI _pausedTitle;

	public override void Init() 
	{
		Transform devicePlayer = Get<Transform>("ContainerPlayers/player0");

		// Six cards are built. The first is added to the player0 container and the other five are
		// clones under the same parent. Scale is reset after SetParent because reparenting keeps
		// the world transform by default, which can change local scale.
		_pauseCards = new GamePauseCard[6];

		_pauseCards[0] = devicePlayer.gameObject.AddComponent<GamePauseCard>();

		for (int i = 1; i < _pauseCards.Length; i++)
		{
			_pauseCards[i] = Object.Instantiate(_pauseCards[0]);
			_pauseCards[i].transform.SetParent(_pauseCards[0].transform.parent);
			_pauseCards[i].transform.localScale = Vector3.one;
		}

		_playButton = Get<HoverButton>("btnPlay");
		_playButton.hover.selectedGraphic = _playButton.GetComponent<Image>();
		_playButton.onClick.AddListener(OnClickResume);

		_homeButton = Get<HoverButton>("btnHome");
		_homeButton.hover.selectedGraphic = _homeButton.GetComponent<Image>();
		_homeButton.onClick.AddListener(OnQuitClick);

		_replayButton = Get<HoverButton>("btnReplay");
		_replayButton.hover.selectedGraphic = _replayButton.GetComponent<Image>();
		_replayButton.onClick.AddListener(OnReplayClick);

		_pausedTitle = Get<TextMeshProUGUI>("txtWhoPaused");
		_pausedTitle.text = string.Empty;

		_glow = Get<RectTransform>("mask/glow");
	}

	public override void Enter() 
	{ 
		base.Enter();
		
		Get<RawImage>("bkg").color = PackManager.pack.bgColor;
	}

	public override void OnOpenTray()
	{
		base.OnOpenTray();
		
		UIManager.game.SetHelpVisible(false); //hide help
		UIManager.overlay.cast.SetVisible(true);

		UIManager.overlay.title.Open(Data.copy.ui_game_pause_title);

		UIManager.game.action.ClearScreen();

		// Cards beyond the player count get null and hide themselves; for example, four players
		// leave cards 4 and 5 hidden.
		for (int i = 0; i < _pauseCards.Length; i++)
			if (i < GameManager.players.Length)
				_pauseCards[i].SetData(GameManager.players[i]);
			else
				_pauseCards[i].SetData(null);

		GameManager.isPaused = true;
	}

	public override void OnCloseTray()
	{
		base.OnCloseTray();
		
		UIManager.overlay.cast.SetVisible(false);
		UIManager.game.SetHelpVisible(true); //show help
		GameManager.isPaused = false;
		
		UIManagerCast.game.GameUnpaused();
	}

	public override void CloseTray()
	{
		base.CloseTray();
		UIManager.overlay.title.Close();
	}

	//PUBLIC/////////////

	public void SetWhoPausedGame(Player player)
	{
		pausedPlayer = player;
		
		// Online, only the player who paused sees the resume button, and replay is hidden.
		// Offline, the title is blank and both resume and replay show. The home button is not
		// touched in either case.
		if(Config.SetupIsOnline)
		{
			//we need to set some words describing who pauses the game: if me else a networked player
			if (player.isDevice)
				_pausedTitle.text = Data.copy.ui_game_pause_youPaused.copy;
			else
				_pausedTitle.text = Data.copy.ui_game_pause_otherPaused.Vars(player.name);

			_playButton.SetVisible(player.isDevice);

			//REPLAY button is unusable in online mode
			_replayButton.Hide();
		}
		else
		{
			//this is single player, always on device
			_pausedTitle.text = string.Empty;
			
			//shows all the options to resume, replay and quit the session
			_playButton.Show();
			_replayButton.Show();
		}

		UIManagerCast.game.GamePaused(player);
	}
	
	///////////////////////////
	///// INSTANCE ACTIONS ////
	public override void Update()
	{
		base.Update();
		
		// Turns the glow 0.125 degrees clockwise on each Update call.
		_glow.Rotate(Vector3.forward, -0.125f);
	}

	public void OnClickResume()
	{
		// The network pause flag is cleared for the device player before the local tray closes.
		NetworkRisk.SetPause(GameManager.game.devicePlayer.idxPlayer, false);
		SetPause(GameManager.game.devicePlayer, false);
	}

	public void SetPause(Player player, bool isPaused)
	{
		// This acts only when the requested state differs from whether the pause tray is open.
		// Repeated pause or resume calls, local or networked, therefore do nothing, and a second
		// pause while the tray is open keeps the first pauser's title.
		bool pauseTrayOpen = UIManager.game.currentTray == BaseTray.eTray.gamePause;

		if (isPaused != pauseTrayOpen)
		{
			if (isPaused)
			{
				SetWhoPausedGame(player);
				UIManager.game.OpenTray(BaseTray.eTray.gamePause);

				//pause the guide if it's popped up ///////////////////
				if (UIManager.game.tutorial.IsOpen)
					UIManager.game.tutorial.PopUpDownGuide(false);
			}
			else
			{
				UIManager.game.CloseTray(BaseTray.eTray.gamePause);

				//unpause the guide if it's popped
				if (UIManager.game.tutorial.IsOpen)
					UIManager.game.tutorial.PopUpDownGuide(true);
			}
		}
	}

	private void OnReplayClick()
	{
		Data.audio.sfx_UiSmallButton.Play();
		
		// The token cost depends on the setup game type; OnReplayConfirm receives the user's
		// answer.
		UIManager.game.ContinueWithTokens(OnReplayConfirm, Data.copy.popup_tokensReplayOk, Settings.GetTokenCost(Config.setupGameType));
	}

	private void OnReplayConfirm(bool isOk)
	{
		if (isOk)
		{
			// The session ID is the device ID, an underscore, and a random file name with its dot
			// removed, so each replay gets a fresh ID. Only local single and local group setups
			// create a session; other types do nothing.
			string uniqueID = Settings.deviceID + "_" + Path.GetRandomFileName().Replace(".", string.Empty);
			
			if (Config.setupGameType == Config.eGameSetupType.localSingle)
			{
				GameManager.session.Create
				(
					GameManager.eGameType.singlePlayer,
					uniqueID,
					OnErrorCreateServerSession,
					OnSessionCreated,
					true
				);
			}
			else if (Config.setupGameType == Config.eGameSetupType.localGroup)
			{
				GameManager.session.Create
				(
					GameManager.eGameType.passPlay,
					uniqueID,
					OnErrorCreateServerSession,
					OnSessionCreated,
					true
				);
			}
		}
	}

	private void OnSessionCreated()
	{
		//reset shared data
		foreach (Player p in GameManager.players) 
		{
			p.Units = 0;
			p.cards = new System.Collections.Generic.List<Card>();
		}
		
		//set game announcement load
		UIManager.game.announcement.freezeAnnouncements = true;
		GameManager.Start(GameManager.seed, false, GameManager.players);
		UIManager.game.announcement.freezeAnnouncements = false;
		UIManager.game.announcement.Open(GameAnnouncement.eType.getReady, GameManager.game.player);
		
		UIManager.Goto(BaseScreen.eState.game,false,false);
		GameManager.GameStarted();
		
		GameManager.session.Start(false, null);
		
		UIManager.game.OnUpdateState();
	}

	private void OnErrorCreateServerSession(int codeError)
	{
		// An error is handled only on the game-end screen, by returning home and showing an error
		// popup with the code. In any other state nothing happens.
		if(UIManager.current.state == BaseScreen.eState.gameEnd)
		{
			UIManager.Goto(BaseScreen.eState.home, true, true);
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorCreate, codeError);
		}
	}

	private void OnQuitClick()
	{
		Data.audio.sfx_UiSmallButton.Play();
		
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnQuitConfirm, Data.copy.popup_gameExitGame);
	}

	private void OnQuitConfirm(OverlayPopup.eResponse response)
	{
		// Only a confirm response quits; any other response leaves the tray open.
		if (response == OverlayPopup.eResponse.confirm)
			GameManager.Quit();
	}
}
