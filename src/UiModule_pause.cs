/*
 * Runs the pause tray. Init clones one scene player card into six and wires the resume, quit and
 * replay buttons. SetPause is the switch: it opens or closes the tray only when the requested
 * state differs from what is showing, and it records who paused first. OnOpenTray and OnCloseTray
 * set GameManager.isPaused and tell the cast display. Replay asks for a token confirmation,
 * creates a new local session and restarts with the stored seed and players, while quit asks for a
 * yes before leaving.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_pause : UiModule
{
    // UI FIELDS

    Button btnPlay;
    Button btnHome;
    Button btnReplay;
    Transform glowTransform;
    TextMeshProUGUI txtWhoPaused;
    /// <summary>
    /// Six card slots; slots beyond the number of players are given null data when the tray opens.
    /// </summary>
    Ui_game_pauseCard[] pauseCards = new Ui_game_pauseCard[6];

    // UI METHODS

    public Player pausedPlayer { get; private set; }

    public override void Init()
    {
        // The scene card becomes slot 0, and the rest are clones placed beside it with their scale
        // reset to one.
        Transform original = Get<Transform>(go, "ContainerPlayers/player0");
        pauseCards[0] = original.gameObject.AddComponent<Ui_game_pauseCard>();
        for (int i = 1; i < pauseCards.Length; i++)
        {
            pauseCards[i] = GameObject.Instantiate<Ui_game_pauseCard>(pauseCards[0]);
            pauseCards[i].transform.SetParent(pauseCards[0].transform.parent);
            pauseCards[i].transform.localScale = Vector3.one;
        }

        btnPlay = Get<Button>(go, "btnPlay");
        (btnPlay as HoverButton).hover.selectedGraphic = btnPlay.GetComponent<Image>();
        btnPlay.onClick.AddListener(OnClickResume);

        btnHome = Get<Button>(go, "btnHome");
        (btnHome as HoverButton).hover.selectedGraphic = btnHome.GetComponent<Image>();
        btnHome.onClick.AddListener(OnClickQuit);

        btnReplay = Get<Button>(go, "btnReplay");
        (btnReplay as HoverButton).hover.selectedGraphic = btnReplay.GetComponent<Image>();
        btnReplay.onClick.AddListener(OnClickReplay);

        txtWhoPaused = Get<TextMeshProUGUI>(go, "txtWhoPaused");
        txtWhoPaused.text = string.Empty;

        glowTransform = Get<Transform>(go, "mask/glow");
    }

    public override void Enter()
    {
        base.Enter();

        // The background takes the current pack's colour each time the module is entered.
        Get<RawImage>(go, "bkg").color = PackManager.pack.bgColor;
    }

    public override void OnOpenTray()
    {
        base.OnOpenTray();

        UiManager.game.SetHelpVisible(false);
        UiManager.overlay.cast.SetVisible(true);
        UiManager.overlay.title.Open(Data.copy.ui_game_pause_title);
        UiManager.game.action.ClearScreen();

        // Update pause cards
        for (int i = 0; i < pauseCards.Length; i++)
        {
            // With 4 players, cards 0 to 3 get a player and cards 4 and 5 get null.
            if (i < GameManager.players.Length)
            {
                pauseCards[i].SetData(GameManager.players[i]);
            }
            else
            {
                pauseCards[i].SetData(null);
            }
        }

        // The game counts as paused only after the cards are filled.
        GameManager.isPaused = true;
    }

    public override void OnCloseTray()
    {
        base.OnCloseTray();

        UiManager.overlay.cast.SetVisible(false);
        UiManager.game.SetHelpVisible(true);
        GameManager.isPaused = false;
        // Closing the tray unpauses both the local game and the cast display.
        UiChromecast.game.GameUnpaused();
    }

    public override void CloseTray()
    {
        base.CloseTray();
        UiManager.overlay.title.Close();
    }

    public void SetWhoPausedGame(Player player)
    {
        pausedPlayer = player;

        // Single player
        if (!Config.SetupIsOnline)
        {
            txtWhoPaused.text = string.Empty;
            btnPlay.gameObject.SetActive(true);
            btnReplay.gameObject.SetActive(true);
        }
        else // Online multiplayer
        {
            if (player.isDevice)
            {
                txtWhoPaused.text = Data.copy.ui_game_pause_youPaused.copy;
            }
            else
            {
                txtWhoPaused.text = Data.copy.ui_game_pause_otherPaused.Vars(player.name);
            }
            // Only let the owner resume
            btnPlay.gameObject.SetActive(player.isDevice);
            btnReplay.gameObject.SetActive(false);
        }

        // Let Chromecast know the game was paused!
        UiChromecast.game.GamePaused(player);
    }

    public override void Update()
    {
        base.Update();

        // Rotates by a fixed 0.125 degrees per Update call, so the speed follows the frame rate:
        // 7.5 degrees per second at 60 frames.
        glowTransform.Rotate(Vector3.forward, -0.125f);
    }

    public void OnClickResume()
    {
        // Tells the network first, then applies the same unpause locally.
        NetworkRisk.SetPause(GameManager.game.playerDevice.idxPlayer, false);
        SetPause(GameManager.game.playerDevice, false);
    }

    public void SetPause(Player player, bool isPaused)
    {
        // Repeated calls that ask for the state already shown do nothing. For example, a second
        // pause while the pause tray is current does not reopen it or change who paused.
        bool showingPaused = UiManager.game.currentTray == Ui_BaseTray.eTray.gamePause;
        if (isPaused != showingPaused)
        {
            if (isPaused)
            {
                SetWhoPausedGame(player);
                UiManager.game.OpenTray(Ui_BaseTray.eTray.gamePause);
                // The tutorial guide is lowered while paused and raised again on resume.
                if (UiManager.game.tutorial.IsOpen)
                {
                    UiManager.game.tutorial.PopUpDownGuide(false);
                }
            }
            else
            {
                UiManager.game.CloseTray(Ui_BaseTray.eTray.gamePause);
                if (UiManager.game.tutorial.IsOpen)
                {
                    UiManager.game.tutorial.PopUpDownGuide(true);
                }
            }
        }
    }

    void OnClickReplay()
    {
        Data.audio.sfx_UiSmallButton.Play();

        // Show confirmation popup
        UiManager.game.ContinueWithTokens(
            OnConfirmReplay,
            Data.copy.popup_tokensReplayOk,
            Settings.GetTokenCost(Config.setupGameType)
        );
    }

    void OnConfirmReplay(bool isOk)
    {
        if (isOk)
        {
            // Update name
            string deviceID = Settings.deviceID + "_" + (Path.GetRandomFileName().Replace(".", string.Empty));
            // Only local single-player and local group games start a replay; other setup types do
            // nothing after confirming.
            if (Config.setupGameType == Config.eGameSetupType.localSingle)
            {
                // Create local game for a single player game
                GameManager.session.Create(
                    GameManager.eGameType.singlePlayer,
                    deviceID,
                    OnErrorCreateServerSession,
                    OnSessionCreated,
                    true
                );
            }
            else if (Config.setupGameType == Config.eGameSetupType.localGroup)
            {
                // Create local game for a multiplayer game
                GameManager.session.Create(
                    GameManager.eGameType.passPlay,
                    deviceID,
                    OnErrorCreateServerSession,
                    OnSessionCreated,
                    true
                );
            }
        }
    }

    void OnSessionCreated()
    {
        // Start game for the host player, which will notify everyone else
        foreach (Player p in GameManager.players)
        {
            // Each player's units and cards are cleared before the restart, which reuses the
            // stored seed and the same players.
            p.Units = 0;
            p.cards = new List<Card>();
        }
        GameManager.Start(GameManager.seed, false, GameManager.players);
        GameManager.session.Start(false); // Send relevant messages to all remote players

        // Open UI
        UiManager.game.announcement.Open(UiModule_announcement.eType.getReady, GameManager.game.player);
        UiManager.Goto(Ui.eState.game, false, false);
        UiManager.game.OnUpdateState();
    }

    void OnErrorCreateServerSession(int codeError)
    {
        // The error popup is shown only if the UI is on the game-end state, and it returns the
        // player home first; in any other state the error is ignored.
        if (UiManager.current.state == Ui.eState.gameEnd)
        {
            // Session was created BEFORE/while pause popup was shown
            UiManager.Goto(Ui.eState.home, true, true);
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_onlineServerErrorCreate, codeError);
        }
    }

    void OnClickQuit()
    {
        Data.audio.sfx_UiSmallButton.Play();

        UiManager.overlay.popup.Open(
            UiModule_popup.eType.attention,
            true,
            true,
            OnConfirmQuit,
            Data.copy.popup_gameExitGame
        );
    }

    void OnConfirmQuit(UiModule_popup.eResponse response)
    {
        // Only a Yes answer quits; any other response leaves the game paused.
        if (response == UiModule_popup.eResponse.Yes)
        {
            GameManager.Quit();
        }
    }
}
