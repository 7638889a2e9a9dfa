/*
 * Automatch waiting screen. On entry it asks NetworkManager to join an automatch room; if the join
 * fails it hosts one with fixed first-round settings. A coroutine polls every 0.5 seconds, and
 * OnPlayersChanged also checks whether the host may start. The host starts at 4 players, or at 3
 * once 3 seconds have passed since hosting, and builds the player list from the Photon players in
 * order.
 */
using DG.Tweening;
using UnityEngine;
using System;
using System.Collections;

public class Ui_multiplayerAutomatch : Ui
{
    /// <summary>
    /// Time.time when this client began hosting after a failed join. Enter sets it to 0.
    /// </summary>
    float timeSinceStarting;

    /// <summary>
    /// Last seen NetworkManager.isJoined. Update only refreshes the spinner text when this changes.
    /// </summary>
    bool isJoined;
    bool isStartedGameAlready;

    public Ui_multiplayerAutomatch() : base(eState.multiplayerAutomatch) { }

    public override void Init()
    {
        base.Init();
    }

    public override void Enter()
    {
        base.Enter();

        Data.tracking.t_Game_Setup_Map_Selection.LogScreen(new Dimension[] { Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                                                           Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()) });

        UiManager.overlay.title.Open(true, Data.copy.Ui_automatch_title);

        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        timeSinceStarting = 0f; 

        // Starting at true means a not-yet-joined network state flips it on the first Update and
        // shows the connecting text.
        isJoined = true;

        isStartedGameAlready = false;

        if (NetworkManager.isConnected)
        {
            NetworkManager.Join(false, NetworkManager.eHostType.automatch);
        }
        else
        {
            Debug.LogError("NOT CONNECTED"); 
        }

        // Started on each entry. Exit stops it together with any coroutine it restarted.
        StartCoroutine(ICheckForStart()); 

        UiManager.overlay.BtnBack.Select(); 
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);

        StopAllCoroutines(); 
    }

    public override void OnBackButtonPressed()
    {
        // Leaves the game session before returning to the games list.
        OnSessionLeave(); 
        UiManager.Goto(eState.multiplayerGames);
    }

    public override void AndroidBackButton()
    {
        OnBackButtonPressed();
    }

    protected override void Update()
    {
        base.Update();

        if (NetworkManager.isJoined)
        {
            if(!isJoined)
            {
                isJoined = true;
                UpdateSpinnerCopy();
            }
        }
        else
        {
            if(isJoined)
            {
                isJoined = false;
                UpdateSpinnerCopy(); 
            }
        }
    }

    void UpdateSpinnerCopy()
    {
        if(NetworkManager.isJoined)
        {
            // While joined, the spinner shows the current player count against a fixed maximum of
            // 4.
            UiManager.overlay.spinner.Open(false, false, Data.copy.Ui_automatch_waitingForPlayers, NetworkManager.players.Length, 4);
        }
        else
        {
            UiManager.overlay.spinner.Open(false, false, Data.copy.Ui_automatch_connecting);
        }
    }

    /// <summary>
    /// Checks every 0.5 seconds, starting itself again until the game can start. Only the host can
    /// pass the check, so on other clients it keeps polling until Exit stops it.
    /// </summary>
    IEnumerator ICheckForStart()
    {
        yield return new WaitForSeconds(0.5f);

        if(isStartGame)
        {
            StartGame(); 
        }
        else
        {
            StartCoroutine(ICheckForStart());
        }
    }

    public void OnJoinFailed()
    {
        if (isActive)
        {
            Debug.Log("Automatch: OnJoinFailed()");

            // Starts the 3-second window that isStartGame measures for a 3-player start.
            timeSinceStarting = Time.time;

            //return to round 1 settings
            PackManager.SetPack(Data.packs[0]);
            GameManager.gameMode = GameManager.eGameMode.worldDomination;
            GameManager.isAutoSetup = true;
            GameManager.isFixedCardValues = false;
            GameManager.isFortifyOnce = true;
            GameManager.turnTime = GameManager.eTurnTime.minutes3;

            Config.setupGameType = Config.eGameSetupType.onlineHost;

            NetworkManager.Host(NetworkManager.eHostType.automatch);
        }
    }

    public void OnJoinSucceeded()
    {
        Debug.Log("Automatch: OnJoinSucceeded() " + NetworkManager.players.Length + "x players"); 

        // One player in the room means this client is alone and creates the session. More than one
        // means it joins an existing session.
        if (UiManager.current.state == eState.multiplayerAutomatch)
        {
            if (NetworkManager.players.Length == 1)
            {
                OnSessionCreate();
            }
            else if (NetworkManager.players.Length > 1)
            {
                OnSessionJoin();
            }
        }
    }

    public void OnPlayersChanged()
    {
        if (isActive)
        {
            UpdateSpinnerCopy();

            // Any non-host client is marked as an online joiner whenever the player list changes.
            if (!NetworkManager.isHost)
            {
                Config.setupGameType = Config.eGameSetupType.onlineJoin;
            }

            if (isStartGame)
            {
                StartGame();
            }
        }
    }

    void OnSessionCreate()
    {
        GameManager.session.Create(GameManager.eGameType.multiplayer, NetworkManager.room.name,
                        NetworkRisk.OnErrorCreateServerSessionCreate, rng: null, cardValuesFixed: false);
    }

    void OnSessionJoin()
    {
        GameManager.session.Join(NetworkManager.room.name, NetworkRisk.OnErrorCreateServerSessionJoin, null, NetworkManager.eHostType.automatch);
    }

    void OnSessionLeave()
    {
        GameManager.session.Leave();
    }

    /// <summary>
    /// True only on the host, either with exactly 4 players or with at least 3 once more than 3
    /// seconds have passed since timeSinceStarting. For example, with hosting at Time.time 20 and 3
    /// players, it turns true after 23.
    /// </summary>
    bool isStartGame
    {
        get
        {
            if (NetworkManager.isHost)
            {
                Debug.Log("[isStartGame] Automatch | Is Host: " + RiskUser.DisplayName + " | Players Length: " + NetworkManager.players.Length + " | Config Max: " + 4);

                if (NetworkManager.players.Length == 4) return true; 
                else if(NetworkManager.players.Length >= 3 && Time.time - timeSinceStarting > 3f) return true; 
            }

            return false; 
        }
    }

    void StartGame()
    {
        // Both the polling coroutine and OnPlayersChanged can call this, and the flag stops a
        // second start once the host has started.
        if (isStartedGameAlready) return; 

        if(NetworkManager.isHost && UiManager.current.state == eState.multiplayerAutomatch)
        {
            PackManager.SetPack(Data.packs.classic);
            PackManager.Show(true);

            Settings.AutoMatchGameSettings(); 

            System.Collections.Generic.List<Player> players = new System.Collections.Generic.List<Player>();

            for (int i = 0; i < NetworkManager.players.Length; i++)
            {
                PhotonPlayer p = NetworkManager.players[i];
                Player player = new Player(p.name);
                player.SetupNet(p);
                // Colour indices follow the order of NetworkManager.players, starting at 0.
                player.idxColor = i;
                player.avatarIdx = p.GetAvatarIdx();
                player.avatarUrl = p.GetAvatarUrl();
                players.Add(player);
            }

            Debug.Log("Start automatch: " + players.Count); 

            Data.achievements.a_startAutomatch.IncrementAchievement(1, true);
            NetworkRisk.Start(players.ToArray());

            isStartedGameAlready = true; 
        }
    }
}
