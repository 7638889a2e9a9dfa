/*
 * Map selection screen for setting up a game. Enter picks the pack, loads the settings, leaves any
 * joined network game, shows at most one first-run prompt and resets the map viewer. SetupGame,
 * reached from the next button or a map press, charges tokens through ContinueWithTokens, then
 * hosts an online lobby or creates a local session before moving to player settings. While a
 * Chromecast is connected, ShowMap mirrors the current pack and settings to it.
 * ValidateSideButtonVisiblility hides back and next while a tray is open, and hides next on a
 * locked map.
 */
using System;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Ui_settingsMap : Ui
{
	private UiModule_mapPackViewer mapViewer;

	public UiModule_settingsMap settings;

	private Button btnRestore;

	private CmpTooltip tooltip;

	private Tween mapChangeDelay;

	private static Action<bool> csg;

	public Ui_settingsMap()
		: base(eState.settingsMap, true, false)
	{
	}

	public override void Init()
	{
		base.Init();
		mapViewer = CreateModule<UiModule_mapPackViewer>("moduleMapViewer");
		settings = CreateModule<UiModule_settingsMap>("moduleSettingsMap");
		AddTray(Ui_BaseTray.eTray.mapSettings, settings, withCloseBtn: true, Ui_BaseTray.eTray.none, settings.go);
		btnRestore = Get<Button>("btnRestore");
		btnRestore.onClick.AddListener(delegate
		{
			OpenTray(Ui_BaseTray.eTray.mapSettings);
			Data.audio.sfx_UiSmallFooterButtons.Play();
		});
		Get<Button>("btnOptions").onClick.AddListener(delegate
		{
			Data.audio.sfx_UiSmallFooterButtons.Play();
			OpenTray(Ui_BaseTray.eTray.mapSettings);
		});
	}

	protected override void Update()
	{
		base.Update();
		UiManager.game.camera.UpdateSequence();
		// Each frame in an online lobby, the side buttons are re-checked, because the next button
		// depends on the connection and lobby state.
		if (Config.SetupIsOnline && NetworkManager.isOnline && NetworkManager.isConnected && NetworkManager.isLobby)
		{
			if (NetworkManager.isJoined)
			{
				Debug.Log("Re-validate button");
			}
			ValidateSideButtonVisiblility();
		}
	}

	public override void Enter()
	{
		base.Enter();
		Settings.isTutorialGame = false;
		// Before any pack has been chosen, the classic pack is used.
		if (mapViewer.selectedPack == null)
		{
			PackManager.SetPack(Data.packs.classic);
		}
		else
		{
			PackManager.SetPack(mapViewer.selectedPack);
		}
		ShowMap();
		SetBackButtonVisibility(active: true);
		UiManager.overlay.title.Open(Data.copy.Ui_settingsMap_title);
		Settings.LoadGameSettings();
		((Component)btnRestore).gameObject.SetActive(false);
		if (NetworkManager.isJoined)
		{
			NetworkManager.Leave(autoJoin: false);
		}
		// The counter grows by one on each entry. When it reaches 5 the arrows tip shows once, and
		// the counter jumps to 10 so later increments pass over 5.
		Settings.mapScrollingTipCounter++;
		// Only one prompt shows per entry. The first-time popup takes precedence, then the
		// settings tip, then the arrows tip.
		if (!Settings.hasSeenTryOfflineFirstMessage)
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.attention, hasCloseBtn: true, isBlockingMode: true, OnCloseFirstTimeMessage, Data.copy.popup_firstTimePlayer);
		}
		else if (!Settings.hasSeenMapSettingsTip)
		{
			Settings.hasSeenMapSettingsTip = true;
			UiManager.overlay.tooltip.Open(Get<Transform>("btnOptions"), Data.tooltip.tip_mapSettingsButton, 0.5f, UiModule_tooltip.eEdge.top);
			UiManager.overlay.tooltip.SetTooltipClosedCallback(OnCloseFirstSettingsTip);
		}
		else if (Settings.mapScrollingTipCounter == 5)
		{
			Settings.mapScrollingTipCounter = 10;
			UiManager.overlay.tooltip.Open(mapViewer.go.transform, Data.tooltip.tip_mapArrows, 0.5f, UiModule_tooltip.eEdge.centerFromBottom);
		}
		// The viewer is positioned on the index of the last pack a game was set up with.
		mapViewer.Reset(Settings.lastMapPlayed);
		Data.tracking.t_Game_Setup_Map_Selection.LogScreen(new Dimension[3]
		{
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
			Dimension.Set(DimensionIndexes.GAMETYPE, (Config.setupGameType != Config.eGameSetupType.localSingle) ? "Pass & Play" : "Single Player")
		});
		if (Config.SetupIsOnline)
		{
			AutoConnect_Check();
		}
		((Selectable)UiManager.overlay.BtnBack).Select();
		mapViewer.go.GetComponentInChildren<HoverMapSelect>().Select();
	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		base.Exit(stateNext, isCloseTray);
		UiManager.game.camera.StopSequence();
		if (mapChangeDelay != null)
		{
			mapChangeDelay.Kill();
		}
		mapViewer.UnloadMapAvatars();
		UiManager.overlay.spinner.Close();
	}

	public void SetupGame()
	{
		// Setup proceeds only while next is visible. ValidateSideButtonVisiblility hides next on
		// locked maps and while a tray is open.
		if (!UiManager.overlay.isNextVisible)
		{
			return;
		}
		if ((mapViewer.GetCurrent() != null) && mapViewer.GetCurrent().mapPack != null)
		{
			switch (mapViewer.GetCurrent().mapPack.pack)
			{
			case DPack.ePack.None:
				Data.audio.sfx_UiMapSelectWorld.Play();
				break;
			case DPack.ePack.france:
				Data.audio.sfx_UiMapSelectFrance.Play();
				break;
			case DPack.ePack.pirate:
				Data.audio.sfx_UiMapSelectPirate.Play();
				break;
			}
		}
		ShowMap();
		// Single player with a currentMapIndex of -1 starts the tutorial directly, with no token
		// charge.
		if (Config.setupGameType == Config.eGameSetupType.localSingle && mapViewer.currentMapIndex == -1)
		{
			GameManager.StartTutorial();
		}
		else if (Config.SetupIsOnline)
		{
			// Online, when not connected to a lobby, nothing happens.
			if (NetworkManager.isOnline && NetworkManager.isConnected && NetworkManager.isLobby)
			{
				ContinueWithTokens(delegate(bool isOk)
				{
					if (isOk)
					{
						if (Config.SetupIsFriends)
						{
							NetworkManager.Host(NetworkManager.eHostType.friends);
							Config.setupGameType = Config.eGameSetupType.friendsHost;
						}
						else
						{
							NetworkManager.Host(NetworkManager.eHostType.others);
							Config.setupGameType = Config.eGameSetupType.onlineHost;
						}
						// The chosen pack's index is stored for Enter to restore next time. If no
						// entry matches, lastMapPlayed is left unchanged.
						for (int i = 0; i < Data.packs.Length; i++)
						{
							if (Data.packs[i] == PackManager.pack)
							{
								Settings.lastMapPlayed = i;
								break;
							}
						}
						UiManager.Goto(eState.settingsPlayers, true, true);
					}
				}, Data.copy.popup_tokensCreateOk, Settings.GetTokenCost(Config.setupGameType));
			}
		}
		else
		{
			ContinueWithTokens(delegate(bool isOk)
			{
				if (isOk)
				{
					// The session id is the device id, an underscore, and a random file name with
					// its dot removed.
					string uuid = Settings.deviceID + "_" + Path.GetRandomFileName().Replace(".", string.Empty);
					if (Config.setupGameType == Config.eGameSetupType.localSingle)
					{
						GameManager.session.Create(GameManager.eGameType.singlePlayer, uuid, OnErrorCreateServerSession, null, false);
					}
					else if (Config.setupGameType == Config.eGameSetupType.localGroup)
					{
						GameManager.session.Create(GameManager.eGameType.passPlay, uuid, OnErrorCreateServerSession, null, false);
					}
					for (int j = 0; j < Data.packs.Length; j++)
					{
						if (Data.packs[j] == PackManager.pack)
						{
							Settings.lastMapPlayed = j;
							break;
						}
					}
					UiManager.Goto(eState.settingsPlayers, true, true);
				}
			}, Data.copy.popup_tokensCreateOk, Settings.GetTokenCost(Config.setupGameType));
		}
	}

	public override void OnBackButtonPressed()
	{
		if (!Config.SetupIsOnline)
		{
			UiManager.Goto(eState.home, true, true);
		}
		else
		{
			UiManager.Goto(eState.multiplayerGames, true, true);
		}
	}

	public override void AndroidBackButton()
	{
		base.AndroidBackButton();
	}

	public override void OnNextButtonPressed()
	{
		if (UiManager.overlay.isNextVisible)
		{
			SetupGame();
		}
	}

	protected override void OnScreenTrayOpen(Ui_BaseTray.eTray tray)
	{
		ValidateSideButtonVisiblility();
		// The tokens display stays hidden while a tray covers the screen.
		UiManager.overlay.tokens.SetVisible(v: false);
	}

	protected override void OnScreenTrayClosed(Ui_BaseTray.eTray tray)
	{
		ValidateSideButtonVisiblility();
		UiManager.overlay.tokens.SetVisible(v: true);
	}

	private void OnCloseFirstTimeMessage(UiModule_popup.eResponse response)
	{
		Settings.hasSeenTryOfflineFirstMessage = true;
		if (response == UiModule_popup.eResponse.ok)
		{
			GameManager.StartTutorial();
		}
	}

	private void OnCloseFirstSettingsTip()
	{
		OpenTray(Ui_BaseTray.eTray.mapSettings);
		// The settings tooltip opens after half of the tray-open duration, with a further delay of
		// the same length.
		DOVirtual.DelayedCall(Data.ani.trayOpen.duration * 0.5f, delegate
		{
			UiManager.overlay.tooltip.Open(Get<Transform>("moduleSettingsMap/Container"), Data.tooltip.tip_mapSettings, Data.ani.trayOpen.duration * 0.5f, UiModule_tooltip.eEdge.centerFromTop);
		}, true);
	}

	public override void ChromecastConnected()
	{
		base.ChromecastConnected();
		ShowMap();
	}

	public void SetActiveMap(MapPackViewerMap map)
	{
		PackManager.SetPack(map.mapPack);
		// Killing the pending delay means rapid map changes only push the last map to the
		// Chromecast, 1.5 seconds after it is chosen.
		if (mapChangeDelay != null)
		{
			mapChangeDelay.Kill();
		}
		if (UiChromecast.isConnected)
		{
			mapChangeDelay = DOVirtual.DelayedCall(1.5f, ShowMap, true);
		}
		ValidateSideButtonVisiblility();
	}

	private void ShowMap()
	{
		if (!UiChromecast.isConnected)
		{
			return;
		}
		PackManager.Show(val: true);
		UiManager.game.camera.StartSequence();
		UiChromecast.settingsMap.SetMap(PackManager.pack);
		// The tutorial card sends fixed values: game mode 3, auto setup, unlimited turn time and
		// fixed card values.
		if ((mapViewer.GetCurrent() as MapPackViewerMap).IsTutorial)
		{
			UiChromecast.settingsMap.UpdateInfo(Data.copy.mapPack_name_tutorial.copy, 3, Data.copy.eSetup_auto.copy, Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.unlimited], Data.copy.eCardValue_fixed.copy, null, null);
		}
		else
		{
			UiChromecast.settingsMap.UpdateInfo(null, (int)Settings.gameMode, Settings.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy, Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime], Settings.isFixedCardValues ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy, null, null);
		}
	}

	public void ValidateSideButtonVisiblility()
	{
		SetBackButtonVisibility(currentTray == Ui_BaseTray.eTray.none);
		// Next stays hidden on a locked map, both online and offline.
		bool flag = !(mapViewer.GetCurrent() as MapPackViewerMap).IsLocked;
		if (Config.SetupIsOnline)
		{
			SetNextButtonVisibility(currentTray == Ui_BaseTray.eTray.none && NetworkManager.isConnected && NetworkManager.isLobby && flag);
		}
		else
		{
			SetNextButtonVisibility(currentTray == Ui_BaseTray.eTray.none && flag);
		}
	}

	private void OnErrorCreateServerSession(int errorCode)
	{
		Debug.Log("Error on creating a game start");
		// On the home screen nothing is shown. Otherwise the screen goes back first, and error
		// code 667 selects the game-full popup instead of the generic create error.
		if (UiManager.current.state != eState.home)
		{
			UiManager.Back();
			if (errorCode == 667)
			{
				UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameFull_Server, errorCode);
			}
			else
			{
				UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_onlineServerErrorCreate, errorCode);
			}
		}
	}
}
