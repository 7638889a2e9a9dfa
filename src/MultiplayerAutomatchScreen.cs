/*
 * Runs the automatch lobby screen. On entering, it tries to join an automatch room; if the join
 * fails, it sets up a fixed world-domination game and hosts one itself. Callbacks for join results
 * and player changes create or join the matching server session and refresh the spinner text. A
 * half-second polling coroutine and player-change events both call StartGame, which only the host
 * acts on. The game starts with four players, or with three or more once over three seconds have
 * passed since the failed join, and a flag keeps it from starting twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerAutomatchScreen : BaseScreen
{
	
	#region Member Variables
	
	/// <summary>
	/// Time.time recorded when this client fell back to hosting. Enter resets it to zero, so the
	/// three-second check in isStartGame measures from the failed join.
	/// </summary>
	private float timeSinceStarting;
	/// <summary>
	/// Last seen value of NetworkManager.isJoined. Update compares against it so the spinner is
	/// redrawn only when the joined state flips. Because Enter sets it true, the first Update while
	/// not yet joined flips it to false and shows the connecting text.
	/// </summary>
	private bool isJoined;
	/// <summary>
	/// Set once the host has launched the match. Both the coroutine and OnPlayersChanged can reach
	/// StartGame, so this flag makes the later calls return early.
	/// </summary>
	private bool isStartedGameAlready;
	
	#endregion

	#region States
	
	public MultiplayerAutomatchScreen():base(BaseScreen.eState.multiplayerAutomatch, true, false){
    }
    
    #endregion
	
	#region Abstract Overrides
    
    public override void Init()
    {
        base.Init();

    }

    public override void Enter()
    {
        base.Enter();

		Data.tracking.t_Game_Setup_Map_Selection.LogScreen(new Dimension[] {
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        });

        UIManager.overlay.title.Open(true, Data.copy.Ui_automatch_title);

        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        timeSinceStarting = 0;
        isJoined = true;
        isStartedGameAlready = false;
        
        // When not connected, nothing is joined and only an error is logged, but the polling
        // coroutine below still starts.
        if (NetworkManager.isConnected)
            NetworkManager.Join(false, NetworkManager.eHostType.automatch, "");
        else
            Debug.LogError("NOT CONNECTED");
            
        StartCoroutine(ICheckForStart());

        UIManager.overlay.BtnBack.Select();
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);
        
        // Stops the ICheckForStart loop, which otherwise keeps rescheduling itself.
        StopAllCoroutines();
    }

    public override void OnBackButtonPressed(){
        // Leaves the server session and clears the stored last game id before returning to the
        // games list.
        OnSessionLeave();
        UIManager.Goto(BaseScreen.eState.multiplayerGames);
    }
    
    public override void AndroidBackButton(){
        OnBackButtonPressed();
    }
    
    protected override void Update()
    {
        base.Update();
        
        if (NetworkManager.isJoined)
        {
            if (!isJoined)
            {
                isJoined = true;
                UpdateSpinnerCopy();
            }
        }
        else
        {
            if (isJoined)
            {
                isJoined = false;
                UpdateSpinnerCopy();
            }
        }
    }
    
    #endregion
    
    #region Screen
    
    private void UpdateSpinnerCopy()
    {
		// While joined, the spinner shows the current player count out of a maximum of four.
		if (NetworkManager.isJoined)
			UIManager.overlay.spinner.Open(false, false, Data.copy.Ui_automatch_waitingForPlayers, NetworkManager.players.Length, 4);
		else
			UIManager.overlay.spinner.Open(false, false, Data.copy.Ui_automatch_connecting);
    }
    
    private System.Collections.IEnumerator ICheckForStart()
    {
        // Each pass waits half a second, then either starts the game or launches a fresh copy of
        // itself, so polling continues until a start or Exit.
        yield return new WaitForSeconds(.5f);
        if (isStartGame)
            StartGame();
        else
            StartCoroutine(ICheckForStart());
    }

	#endregion

	#region Networking

    public void OnJoinFailed()
    {
        // Ignored when the screen isn't active. Otherwise this client hosts an automatch room
        // itself, using the first pack, auto setup, one fortify per turn and three-minute turns.
        if (isActive)
        {
            Debug.Log("Automatch: OnJoinFailed()");
            timeSinceStarting = Time.time;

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
        Debug.Log("[Automatch.OnJoinSucceeded] Players Count: " + NetworkManager.players.Length);

        if (UIManager.current.state == BaseScreen.eState.multiplayerAutomatch)
        {
            // A count of one means this client made the room, so it creates the server session;
            // more than one means it joined an existing room and joins that session.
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

            if (!NetworkManager.isHost) // maintainer of connection will do the setup until started
                Config.setupGameType = Config.eGameSetupType.onlineJoin;

            if (isStartGame)
                StartGame();
        }
    }

	private void OnSessionCreate()
	{
		// host also creates the server session - to keep track of stats & to handle incomplete games.
        GameManager.session.Create(GameManager.eGameType.multiplayer,
			NetworkManager.room.name, 
			NetworkRisk.OnErrorCreateServerSessionCreate, null);
	}
	
	private void OnSessionJoin(){
		// peers join the server session
		GameManager.session.Join(NetworkManager.room.name, 
			NetworkRisk.OnErrorCreateServerSessionJoin,
			null,
			NetworkManager.eHostType.automatch);
	}
	
	private void OnSessionLeave()
	{
        GameManager.session.Leave();
        Settings.lastOnlineGameId = "";
	}
    
    private bool isStartGame
    {
        get
        {
            // Example: a host with 3 players 2 seconds after the failed join gets false, and gets
            // true at 3.1 seconds. With 4 players it gets true at once. Non-hosts always get
            // false.
            if (NetworkManager.isHost)
            {
                if (NetworkManager.players.Length == 4)
                {
                    return true;
                }
                else if (NetworkManager.players.Length >= 3)
                {
                    if (Time.time - timeSinceStarting > 3)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    private void StartGame()
    {
        if (isStartedGameAlready)
            return;
        
        if (NetworkManager.isHost)
        {
            if (UIManager.current.state == BaseScreen.eState.multiplayerAutomatch)
            {
				// The host alone builds the player list and starts the match for everyone, after
				// switching to the classic pack and automatch settings.
				NetworkRisk.StartConfirmationPhase();
                PackManager.SetPack(Data.packs.classic);
                PackManager.Show();
                Settings.AutoMatchGameSettings();
                
                List<Player> tmpPlayers = new List<Player>();
                for (int curPlayerIdx = 0; curPlayerIdx < NetworkManager.players.Length; curPlayerIdx++)
		        {
                    PhotonPlayer p = NetworkManager.players[curPlayerIdx];
				
                    Player player = new Player(p.name);
                    player.SetupNet(p);
                    // The colour index follows the order of NetworkManager.players, so the first
                    // listed player gets colour 0.
                    player.idxColor = curPlayerIdx;
                    player.avatarIdx = p.GetAvatarIdx();
                    player.avatarUrl = p.GetAvatarUrl();
                    tmpPlayers.Add(player);
		        }
		
		        Data.achievements.a_startAutomatch.IncrementAchievement();
                NetworkRisk.Start(tmpPlayers.ToArray());

                isStartedGameAlready = true;
            }
        }
    }
	
	#endregion
}
