/*
 * Tracks one game's record on a remote server: it creates or joins the game, registers the player
 * roster at start, sends throttled stat updates during play, reports final positions and leaves.
 * The isStarted flag gates the calls: Create clears it; Join, ReConnected and Start set it; Update
 * and End run only while it is set; End and Leave clear it. Start, Update and End build parameters
 * per player slot with keys ending in "_N", where N is the slot index plus one. Tutorial games
 * skip the start, update, end and leave requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
 
public class GameSession
{
    private bool isStarted = false;
    private string gameCode = string.Empty;
    public string gameID = string.Empty;
    private static DServerApi.delegateLoaded arf;
    private static DServerApi.delegateLoaded arg;
	/// <summary>
	/// Static, so every GameSession instance shares it. It holds the earliest Time.time at which
	/// Update may send again.
	/// </summary>
	private static float timeLastUpdate=0;
    public GameSession()
    {
    }

    /// <summary>
    /// Returns at once if a game is already started, unless forceRestart is set. A pending server
    /// call is aborted when a new one cannot start. isStarted is reset to false, and a created game
    /// still needs Start.
    /// </summary>
    public void Create(GameManager.eGameType gameType, string gameID, Action<int> OnError, Action OnSuccess, bool forceRestart = false)
    {
        Debug.Log("[GameSession.Create] IsStarted: " + isStarted + " | Force Restart: " + forceRestart + " | Game ID: " + gameID + " | Game Type: " + gameType);
        if (isStarted && !forceRestart)
            return;

            if (!Server.canStartCall)
                Server.AbortLastCall();
            this.isStarted = false;
            this.gameID = gameID;

            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars.Add("key", gameID);
            // The map is the 1-based position of the current pack in Data.packs. A pack that is
            // not in the list gives IndexOf -1, so the map is sent as 0.
            vars.Add("map", Array.IndexOf(Data.packs.ToArray(), PackManager.pack) + 1);
            // The enum values here and below are sent 1-based. cardLevel is 1 for fixed card
            // values and 2 otherwise.
            vars.Add("type", (int)gameType + 1);
            vars.Add("mode", (int)(GameManager.gameMode + 1));
            vars.Add("cardLevel", GameManager.isFixedCardValues ? 1 : 2);
            vars.Add("AILevel", (int)GameManager.botDifficulty+1);
            vars.Add("timer", (int)GameManager.GetTurnTimeSeconds());
            Data.serverApi.gameCreate.Call((item, error) =>
            {
                // Only the host acts on a successful reply: it marks the room available and
                // forwards the shareKey and Ip when the reply contains them.
                if (NetworkManager.isHost && item.isOk)
                {
                    NetworkManager.SetRoomAvailable();
                    if (item.ContainsKey("shareKey"))
                    {
                        string shareKey = item.GetItem<string>("shareKey");
                        NetworkManager.SetShareKey(shareKey);
                        UIManager.settingsPlayers.UpdateShareKey(shareKey);
                    }
                    if (item.ContainsKey("Ip"))
                    {
                        string room_ip = item.GetItem<string>("Ip");
                        NetworkManager.SetIp(room_ip);
                    }
                }


                // For pass-and-play, or a game type whose value is 0, OnSuccess runs even when the
                // request failed, unless the error is 619 or -1. For example, passPlay with error
                // 500 still succeeds. Every other type follows item.isOk.
                if((gameType == GameManager.eGameType.passPlay || (int)gameType == 0) && error != 619 && error != -1)
				{
					Debug.Log("It's ok to play games when the server is in maintainace mode");
					if(OnSuccess != null) OnSuccess();
				}
				else
				{ 
                if (!item.isOk)
                {
                    if (OnError != null) OnError(error);
                }
                else
                {
                    if (OnSuccess != null) OnSuccess();
                } 
				}
            }, vars);
    }

    /// <summary>
    /// Marks the session started without any server call. Update and End then proceed, and Start
    /// returns early unless forced.
    /// </summary>
    public void ReConnected()
    {
        isStarted = true;

    }
    /// <summary>
    /// isStarted is set before the request is sent, so the session counts as started even if the
    /// join later fails.
    /// </summary>
    public void Join(string roomId, Action<int> OnError, Action<NetworkManager.eHostType, string> OnSuccess, NetworkManager.eHostType hostType)
    {
        gameID = roomId;
        isStarted = true;

        Debug.Log("[GameSession.Join] Game ID: " + gameID);

        if (!Server.canStartCall)
            Server.AbortLastCall();

        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars.Add("key", gameID);
        Data.serverApi.gameJoin.Call((item, codeError) =>
        {
            // A failed join reaches OnError only while online. Offline, it calls OnSuccess with
            // the given hostType and roomId.
            if (!item.isOk && NetworkManager.isOnline)
            {
                if (OnError != null)
                    OnError(codeError);
            }
            else
            {
                if (OnSuccess != null)
                    OnSuccess(hostType, roomId);
            }

        }, vars);
    }

    public void Start(bool forceStart = false, List<Player> inactivePlayers = null)
    {

        if (isStarted && !forceStart)
            return;

        isStarted = true;

        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars.Add("key", gameID);

        var listInactivePlayers = new List<string>();
        // Each slot takes one of three forms. A human listed in inactivePlayers is sent as an AI
        // (type 2, avatar 2). A player with a userId is sent by session and ID. Any other player
        // is sent by name and avatarIdx+1.
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            var p = GameManager.players[i];
            if (!p.isAi && inactivePlayers != null && inactivePlayers.Contains(p))
            {
                vars.Add("playerName_" + (i + 1), p.name);
                vars.Add("playerAvatar_" + (i + 1), 2);
                vars.Add("playerType_" + (i + 1), 2);
                listInactivePlayers.Add(p.name);
            }
            else if (p.userId != 0)
            {
                vars.Add("playerSession_" + (i + 1), p.serverSession);
                vars.Add("playerID_" + (i + 1), p.userId);
                vars.Add("playerType_" + (i + 1), 1);
            }
            else
            {
                vars.Add("playerName_" + (i + 1), p.name);
                vars.Add("playerAvatar_" + (i + 1), p.avatarIdx + 1);
                vars.Add("playerType_" + (i + 1), p.isAi ? 2 : 1);
            }
        }


        // Other connected players are told which humans were turned into AI, but only when at
        // least one was.
        if (NetworkManager.isConnected && listInactivePlayers.Count > 0)
        {
            NetworkRisk.ShowTurnedIntoAIMessage(string.Join(",", listInactivePlayers.ToArray()));
        }

        if(!Settings.isTutorialGame)
        Main.CoroutineStart(CallStartInternal(vars));
    }

    /// <summary>
    /// Checks Server.isBusy every 0.25 seconds and sends the start request once the server is free.
    /// </summary>
    private IEnumerator CallStartInternal(Dictionary<string, object> vars)
    {
        while (Server.isBusy)
        {
        	yield return new WaitForSeconds(0.25f);
        }

        CallStart(vars);
    }

    private void CallStart(Dictionary<string, object> vars)
    {
            // The reply is ignored, so a failed start is not reported.
            Data.serverApi.gameStart.Call((item, error) =>
            {
            }, vars);
    }
	
	/// <summary>
	/// Online with a room, this asks the server to give control to this client by room name. On the
	/// game screen it also schedules Update after 0.5 seconds, ignoring time scale.
	/// </summary>
	public void ChangeHost()
	{
		if (NetworkManager.isOnline && NetworkManager.room != null)
		{
			Data.serverApi.gameTakeControl.Call(NetworkManager.room.name);
		}

	    if (UIManager.current.state == BaseScreen.eState.game)
	    {
	        // The scheduled Update still passes through the 10-second throttle.
	        DOVirtual.DelayedCall(0.5f, GameManager.session.Update, true);
	    }
	}

    public void Update()
    {
        if (!isStarted)
            return;

			// Example: a call at Time.time 3, with the value still 0, sends and sets the next
			// allowed time to 13. Any call before 13 returns.
			if(Time.time>timeLastUpdate)
				timeLastUpdate=Time.time+10;
			else
				return;
		

        Dictionary<string, object> vars = new Dictionary<string, object>();
        CommonUpdateCall(vars);

        
        if(!Settings.isTutorialGame)
        Data.serverApi.gameUpdate.Call(OnLoadedGameUpdate, vars);
    }

    private void OnLoadedGameUpdate(DServerApi item, int error)
    {
        // Error 791 on the host makes it take control of the room and then call Update again. That
        // second call is subject to the same throttle.
        if (error == 791 && NetworkManager.isHost)
        {
            Data.serverApi.gameTakeControl.Call((itm, err) => { Update(); }, NetworkManager.room.name);
        }
    }

    /// <summary>
    /// Uses Dictionary.Add, so vars must not already hold these keys. statsDice needs at least six
    /// entries.
    /// </summary>
    private void CommonUpdateCall(Dictionary<string, object> vars)
    {
        vars.Add("key", gameID);
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            Player player = GameManager.players[i];
            if (player.userId != 0)
            {
                vars.Add("playerSession_" + (i + 1), player.serverSession);
                vars.Add("playerID_" + (i + 1), player.userId);
                vars.Add("playerType_" + (i + 1), 1);
            }
            else
            {
                vars.Add("playerName_" + (i + 1), player.name);
                vars.Add("playerAvatar_" + (i + 1), player.avatarIdx + 1);
                vars.Add("playerType_" + (i + 1), (player.isAi ? 2 : 1));
            }

            vars.Add("playerOnline_" + (i + 1), player.isOnline);
            vars.Add("playerAutomated_" + (i + 1), player.IsAutomated);

            vars.Add("rolled_1_" + (i + 1), player.statsDice[0]);
            vars.Add("rolled_2_" + (i + 1), player.statsDice[1]);
            vars.Add("rolled_3_" + (i + 1), player.statsDice[2]);
            vars.Add("rolled_4_" + (i + 1), player.statsDice[3]);
            vars.Add("rolled_5_" + (i + 1), player.statsDice[4]);
            vars.Add("rolled_6_" + (i + 1), player.statsDice[5]);
            vars.Add("timePlayed_" + (i + 1), Mathf.CeilToInt(player.statsTimePlayed));
            vars.Add("totalMoves_" + (i + 1), player.statsMoved);
            vars.Add("automatedMoves_" + (i + 1), player.statsMovedAutomated);
            vars.Add("offlineMoves_" + (i + 1), player.statsMovedOffline);
            vars.Add("troopsLost_" + (i + 1), player.statsLost);
            vars.Add("troopsDefeated_" + (i + 1), player.statsDefeated);
            // Sent 1-based. A player missing from the ranking gets 0.
            vars.Add("position_" + (i + 1), GetPlayerRank(player) + 1);
        }
    }

    /// <summary>
    /// The ranking is fetched again for each call, so filling all slots builds it once per player.
    /// The result is -1 when the player is absent.
    /// </summary>
    private int GetPlayerRank(Player player)
    {
        var playerRanking = GameManager.GetPlayerRanking();
        return Array.IndexOf(playerRanking, player);
    }

    public void End(Player[] playerRanking)
    {

        if (!isStarted)
            return;

        // Cleared first, so a second End call does nothing.
        isStarted = false;

        Dictionary<string, object> vars = new Dictionary<string, object>();
        CommonUpdateCall(vars);
        if (gameID == string.Empty)
        {
            Debug.LogError("We called GameSession.Leave but the gameID is empty or unkown");
        }

        // Each slot's position is replaced by its 1-based index in the given playerRanking, which
        // overrides the ranking from GameManager.
        for (int i = 0; i < GameManager.players.Length; i++)
        {
            var key = "position_" + (i + 1);
            if (vars.ContainsKey(key))
            {
                vars[key] = Array.IndexOf(playerRanking, GameManager.players[i]) + 1;
            }
            else
            {
                vars.Add(key, Array.IndexOf(playerRanking, GameManager.players[i]) + 1);
            }
        }

        // Marks this as the final update. It bypasses the Update throttle because gameUpdate is
        // called directly.
        vars.Add("completed", 1);
        if(!Settings.isTutorialGame)
        {
            Data.serverApi.gameUpdate.Call((item, error) =>
            {
                
            }, vars);
        }

    }

    /// <summary>
    /// Sends a leave request only while started and outside the tutorial. isStarted is cleared in
    /// every case.
    /// </summary>
    public void Leave()
    {
		Debug.Log("# GameSession.Leave("+gameID+" )");
	        if (isStarted)
	        {
	            Dictionary<string, object> vars = new Dictionary<string, object>();
	            vars.Add("key", gameID);
		        if (!Settings.isTutorialGame)
		        {
		            Data.serverApi.gameLeave.Call(vars);
		        }
	
		    }
        isStarted = false;
    }
}
