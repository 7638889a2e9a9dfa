/*
 * Carries a Photon multiplayer board game's traffic between devices: each static method checks
 * that a networked game is running, packs its arguments into plain values (map indices, player
 * indices, enum names, delimited strings, serialized state) and sends them through one shared
 * PhotonView. The matching PunRPC instance method on each receiver checks the UI state and
 * indices, then rebuilds objects from the map or player arrays and updates the game or UI. Much
 * game state travels as whole GameState strings rather than deltas. Messages sent as buffered go
 * through a single dispatcher that drops repeats by key. The class also handles room, lobby,
 * host-switch, start-confirmation, quit and reconnection callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System.Text;

/// <summary>
/// One instance lives on a dedicated GameObject made by Init; almost everything else is static so
/// callers never need a reference, while the PunRPC handlers must be instance methods for
/// PhotonView to call them.
/// </summary>
public class NetworkRisk : Photon.PunBehaviour
{
	#region PUBLIC

	#region ENGINE

	/// <summary>
	/// Set once by Init; later Init calls leave it and the view untouched.
	/// </summary>
	public static NetworkRisk instance;

	/// <summary>
	/// Unscaled time of the last activity ping this device actually broadcast, used to throttle
	/// PingActivityTouch.
	/// </summary>
	static float timeLastTouch = 0;
	/// <summary>
	/// True while the host's inactivity popup opened by RPC_SendInactivityMessage is on screen;
	/// PingActivityTouch uses it to decide whether to close that popup.
	/// </summary>
	static bool inactivityWarningOpen = false;
	/// <summary>
	/// Public flag raised when an inactivity warning arrives and cleared by the next broadcast
	/// activity ping.
	/// </summary>
	public static bool inactivityWarningState = false;
	/// <summary>
	/// Holds a units-received announcement that arrived before the player list was built; rpc_Start
	/// opens it and clears it once the game exists. Only the latest such message is kept.
	/// </summary>
	static NetworkUnitsReceivedMessage cachedMessageUnitsReceived;
	/// <summary>
	/// Confirmation-phase state: whether the phase has ended, and whether this device was host when
	/// it began, so ValidatePlayers can spot a host change during the phase.
	/// </summary>
	static bool _confirmationPhaseEnded;
	static bool _confirmationHost;
	/// <summary>
	/// Pending quit callback; whichever comes first, the timeout or enough quit replies, invokes it
	/// and sets it to null, so it runs at most once per QuitGame.
	/// </summary>
	static System.Action<bool> _OnConfirmQuit;

	#endregion

	#endregion

	#region MONOBEHAVIOUR

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// Shared PhotonView behind every send helper; it stays null until Init runs, so every send
	/// needs Init to have been called first.
	/// </summary>
	static PhotonView view;

	/// <summary>
	/// Builds the network object on first call. The view gets the fixed ID 1 because PUN routes an
	/// RPC by view ID, so every device must own a view with the same ID for calls to reach this
	/// component.
	/// </summary>
	public static void Init()
	{
		if (instance == null)
		{
			GameObject go = new GameObject ("NetworkRisk");
			instance = go.AddComponent<NetworkRisk> ();
			view = go.AddComponent<PhotonView> ();
			view.viewID = 1;
		}
	}

	#region NETWORKING HELPERS

	/// <summary>
	/// Sends to every client including this one; with isBuffered the room also keeps the call for
	/// players who join later.
	/// </summary>
	public static void RPC_All (string methodName, params object[] vars)
	{
		RPC_All (false, methodName, vars);
	}

	public static void RPC_All (bool isBuffered, string methodName, params object[] vars)
	{
		if (!isBuffered) {
			view.RPC (methodName, PhotonTargets.All, vars);
		} else {
			// Buffered calls are wrapped in RPC_Call_Buffered with a key prepended, so a replay to
			// a device that already ran the call can be recognised and dropped.
			view.RPC ("RPC_Call_Buffered", PhotonTargets.AllBuffered, GetBufferArguments (methodName, vars));
		}
	}

	public static void RPC_Others (string methodName, params object[] vars)
	{
		RPC_Others (false, methodName, vars);
	}

	/// <summary>
	/// Same as RPC_All, but the sender is excluded and the method does not run locally.
	/// </summary>
	public static void RPC_Others (bool isBuffered, string methodName, params object[] vars)
	{
		if (!isBuffered) {
			view.RPC (methodName, PhotonTargets.Others, vars);
		} else {
			view.RPC ("RPC_Call_Buffered", PhotonTargets.OthersBuffered, GetBufferArguments (methodName, vars));
		}
	}

	/// <summary>
	/// Only the master client gets the call; if this device is the master, it runs locally.
	/// </summary>
	public static void RPC_Host (string methodName, params object[] vars)
	{
		view.RPC (methodName, PhotonTargets.MasterClient, vars);
	}

	/// <summary>
	/// Argument layout is [key, methodName, original args...], matching the unpacking in
	/// RPC_Call_Buffered.
	/// </summary>
	private static object[] GetBufferArguments (string methodName, params object[] vars)
	{
		// Key is the server timestamp minus a random 0–999, so two buffered calls sent in the same
		// millisecond are unlikely to share a key. Example: timestamp 500000 and random 250 give
		// key 499750.
		int indexServerTimestamp = PhotonNetwork.ServerTimestamp - UnityEngine.Random.Range (0, 1000);
		List<object> args = new List<object> ();
		args.Add (indexServerTimestamp);
		args.Add (methodName);
		args.AddRange (vars);
		return args.ToArray ();
	}

	[PunRPC]
	void RPC_Call_Buffered (params object[] vars)
	{
		// Fewer than two values means there is no key or method name, and the call is ignored
		// without logging.
		if (vars.Length >= 2) {
			int key = (int)vars [0];
			string methodName = (string)vars [1];

			// Strips the key and name; the rest are the real arguments. A bare key and name give
			// an empty array, which suits a method with no parameters.
			object[] vars2 = new object[vars.Length - 2];
			Array.Copy (vars, 2, vars2, 0, vars2.Length);

			// Looks the method up by name on this component, public or private. Only methods
			// marked PunRPC may be invoked, so the dispatcher cannot reach other members.
			System.Reflection.MethodInfo methodInfo = GetType ().GetMethod (methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (methodInfo != null && methodInfo.IsDefined (typeof(PunRPC), true)) {

				// Keys are stored as strings in Settings.rpcBuffer; a key already there means this
				// device has run the call, for example when the room replays buffered calls after
				// a rejoin.
				if (Settings.rpcBuffer.Contains (key.ToString ())) {
					Debug.LogError ("RPC command already executed, Abort '" + methodName + "'");
					return;
				} else {
					List<string> buffer = new List<string> (Settings.rpcBuffer);
					buffer.Add (key.ToString ());
					// Keeps only the last ten keys: adding an eleventh drops the oldest, so a
					// replay older than the ten most recent buffered calls is no longer
					// recognised.
					if (buffer.Count > 10) {
						buffer.RemoveAt (0);
					}

					Settings.rpcBuffer = buffer.ToArray ();

					// The key is recorded before the call, so a call that throws is still treated
					// as executed and is not retried on replay.
					methodInfo.Invoke (this, vars2);
				}
			} else {
				Debug.LogError ("Can't find methodInfo: " + methodName + " of type: " + this.GetType ().ToString ());
			}
		}
	}

	#endregion

	#region QUERY

	/// <summary>
	/// True only while connected to Photon and inside a room; nearly every send and handler checks
	/// this before doing anything.
	/// </summary>
	public static bool isNetGame {
		get {
			if (NetworkManager.isConnected && NetworkManager.isJoined) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The game screen is active and a game object exists. Handlers that touch GameManager.game
	/// check this too, since messages can arrive while the game screen is not up.
	/// </summary>
	static bool isGame {
		get {
			return UIManager.current.state == BaseScreen.eState.game && GameManager.game != null;
		}
	}

	public static bool isCurrentPlayer {
		get {
			if (NetworkManager.isConnected && NetworkManager.isJoined) {
				// && binds tighter than ||: true when the turn belongs to this Photon player, or
				// when the turn player is AI and this device is host, since the host acts for AI
				// players.
				if (GameManager.game.player.photonPlayer == PhotonNetwork.player || GameManager.game.player.isAi && NetworkManager.isHost) {
					return true;
				}
			}
			return false;
		}
	}

	#endregion

	#region ACTIVITY

	public static void PingActivityTouch ()
	{
		// Throttle: a touch within 1.5 s of the last sent ping is ignored, and the timer moves
		// only when a ping is sent. Example: sent at 10.0, touch at 11.2 ignored (1.2 ≤ 1.5),
		// touch at 11.6 sends.
		if (!isNetGame || isGame == false || Time.unscaledTime - timeLastTouch <= 1.5f) {
			return;
		}

		timeLastTouch = Time.unscaledTime;

		// Closes the popup only if it is the host's inactivity warning, so any other attention
		// popup the player is reading stays open.
		if (inactivityWarningOpen && UIManager.overlay.popup.isOpen && UIManager.overlay.popup.CurrentType == OverlayPopup.eType.attention && UIManager.overlay.popup.CopyID == Data.copy.popup_gameInactiveWarningFromHost.id) {
			UIManager.overlay.popup.Close ();

			if (isNetGame && isGame && UIManager.game.currentTray == BaseTray.eTray.gameStatus && UIManager.game.announcement.countQueue == 0) {
				UIManager.game.OpenTray (BaseTray.eTray.gameStatus); // need to reopen the tray to force the yourTurnTray to open if its your turn.
			}
            
		}

		// Local warning flags are cleared before the broadcast; the RPC then resets the same
		// player's timer on every device, this one included.
		inactivityWarningState = false;
		inactivityWarningOpen = false;
		GameManager.game.player.hasSendInactiveWarning = false;

		// Sent to All so this device also runs the handler and stamps its own player's
		// timeLastTouch.
		RPC_All ("RPC_PingActivityTouch", NetworkManager.player.GetDeviceId ());
	}

	[PunRPC]
	void RPC_PingActivityTouch (string deviceId)
	{
		if (isNetGame == false || isGame == false) {
			return;
		}

		// Players are matched by device ID, not index. On the host a matching automated player is
		// handed back to human control because it has shown activity.
		foreach (Player player in GameManager.players) {
			if (player.deviceId == deviceId) {
				player.timeLastTouch = Time.unscaledTime;
				player.hasSendInactiveWarning = false;

				if (NetworkManager.isHost && player.IsAutomated) {
					player.IsAutomated = false;
				}
			}
		}
	}

	/// <summary>
	/// Host-only. If the warned player is on the host's own device, the handler runs directly and
	/// no network message is sent.
	/// </summary>
	public static void SendInactivityMessage (Player player, float timeWarning)
	{
		if (NetworkManager.isHost && isNetGame && isGame) {
			if (player.isDevice) {
				instance.RPC_SendInactivityMessage (player.idxPlayer, timeWarning);
			} else {
				// Goes to all other devices; each handler checks whether that player index is its
				// own device player, so only the warned player sees the popup.
				RPC_Others ("RPC_SendInactivityMessage", player.idxPlayer, timeWarning);
			}
		}
	}

	[PunRPC]
	void RPC_SendInactivityMessage (int indexPlayer, float timeWarning)
	{
		// The players array is indexed directly, so indexPlayer must be valid on the receiver.
		if (isNetGame && isGame && GameManager.players [indexPlayer].isDevice) {
			inactivityWarningState = true;
            UIManager.game.ForceCloseAllUi();
			// The warning value is passed to the popup with the copy; the popup stays open until
			// the next activity ping or another close.
			UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, false, null, Data.copy.popup_gameInactiveWarningFromHost, timeWarning);
			inactivityWarningOpen = true;
		}
	}

	/// <summary>
	/// Asks the host for every player's inactivity, tagged with this device's player index so the
	/// reply can be filtered.
	/// </summary>
	public static void GetActivityTimes ()
	{
		RPC_Host ("RPC_GetActivityTimes", GameManager.game.devicePlayer.idxPlayer);
	}

	[PunRPC]
	void RPC_GetActivityTimes (int playerIndex)
	{
		if (NetworkManager.isHost == false || isNetGame == false || isGame == false) {
			return;
		}

		string times = string.Empty;
        
		foreach (Player player in GameManager.players) {
			// Builds "index:secondsInactive:warned|" for each player, with seconds in invariant
			// culture so the decimal mark is always '.'. Example: "0:3.5:False|2:41.25:True|".
			times += player.idxPlayer + ":" + player.TimeInactive.ToString (System.Globalization.CultureInfo.InvariantCulture) + ":" + player.hasSendInactiveWarning + "|";
		}

		// The reply goes to All; only the device whose player index matches the requester applies
		// it.
		RPC_All ("RPC_SendActivityTimes", playerIndex, times);
	}

	[PunRPC]
	void RPC_SendActivityTimes (int playerIndex, string times)
	{

		if (isNetGame == false || isGame == false || GameManager.players [playerIndex].isDevice == false) {
			return;
		}

		// The trailing '|' leaves an empty last element, which the IsNullOrEmpty check skips.
		List<string> timesSplit = new List<string> (times.Split ('|'));

		foreach (string timeItem in timesSplit) {
			if (string.IsNullOrEmpty (timeItem) == false) {
				string[] values = timeItem.Split (':');
				int index = int.Parse (values [0]);
                
				// Parsed with the same invariant culture that wrote it, so a comma-decimal locale
				// cannot misread "3.5".
				float t = float.Parse (values [1], System.Globalization.CultureInfo.InvariantCulture);
				bool state = bool.Parse (values [2]);

				// Devices do not share an unscaledTime clock, so the host's elapsed seconds are
				// turned into a local timestamp. Example: local time 100 and t 41.25 give
				// timeLastTouch 58.75.
				GameManager.players [index].timeLastTouch = Time.unscaledTime - t;
				GameManager.players [index].hasSendInactiveWarning = state;


			}
		}
	}

	#endregion

	#region SYNCTIME

	public static void SyncTime ()
	{
		// Timer sync is skipped for unlimited turn time, since there is no countdown to align.
		if (isNetGame && GameManager.turnTime != GameManager.eTurnTime.unlimited) {
			if (UIManager.current.state == BaseScreen.eState.game) {
				float delay = 0.6f;
				// Receivers get the sender's elapsed time plus 0.6 s, offsetting the time the
				// message spends in transit.
				RPC_Others ("RPC_SyncTime", GameManager.game.timePassed + delay);
			}
		}
	}

	[PunRPC]
	void RPC_SyncTime (float timePassed)
	{
		// Guards repeat the sender's conditions so a message arriving after a screen change or
		// setting change is dropped.
		if (isNetGame && GameManager.turnTime != GameManager.eTurnTime.unlimited && UIManager.current.state == BaseScreen.eState.game) {
			GameManager.game.timePassed = timePassed;
		}
	}

	#endregion

	#region ROUND

	public static void UpdateRound (int round)
	{
		if (isNetGame) {
			RPC_Others ("RPC_UpdateRound", round);
		}
	}

	[PunRPC]
	void RPC_UpdateRound (int round)
	{
		if (isNetGame) {
			GameManager.currentRound = round;
		}
	}

	#endregion

	#region DEPLOY

	/// <summary>
	/// Country objects go over as indices into PackManager.map.countries; a country not in that
	/// array becomes -1.
	/// </summary>
	public static void Deploy (Country[] countries)
	{
		if (isNetGame) {
			int[] idxCountries = new int[countries.Length];
			for (int i = 0; i < countries.Length; i++) {
				idxCountries [i] = Array.IndexOf (PackManager.map.countries, countries [i]);
			}
			// The whole player state string travels with the move, and receivers replace their
			// player state with it rather than replaying the deployment.
			RPC_Others ("RPC_Deploy", idxCountries, GameState.players);
		}
	}

	[PunRPC]
	void RPC_Deploy (int[] idxCountries, string statePlayers)
	{

		if (isNetGame == false) {
			return;
		}

		// Overwrites local player state with the sender's snapshot, then refreshes the game UI
		// from it.
		GameState.players = statePlayers;
		UIManager.game.OnUpdateState ();
	}

	#endregion

	#region ATTACK

	/// <summary>
	/// Local games update achievements straight away. In a networked game the message goes to the
	/// other devices and each applies only what concerns its own device player. defenderWon needs
	/// at least attackCount entries.
	/// </summary>
	public static void AttackResult (int defender, int attackCount, bool[] defenderWon)
	{
		if (isNetGame) {
			RPC_Others ("RPC_AttackResult", defender, attackCount, defenderWon);
		} else {
			// Each battle won as defender adds one to all three defend counters. Example: wins,
			// wins, loss gives +1, +1, then 0, so only an unbroken run builds up.
			for (int i = 0; i < attackCount; i++) {
				if (defenderWon [i] && defender == GameManager.game.devicePlayer.idxPlayer) {
					Data.achievements.a_defend5.IncrementAchievement (1, true);
					Data.achievements.a_defend10.IncrementAchievement (1, true);
					Data.achievements.a_defend15.IncrementAchievement (1, true);
				} else if (!defenderWon [i] && defender == GameManager.game.devicePlayer.idxPlayer) {
					Data.achievements.a_defend5.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
					Data.achievements.a_defend10.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
					Data.achievements.a_defend15.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
				}
			}
		}
	}

	[PunRPC]
	void RPC_AttackResult (int defender, int attackCount, bool[] defenderWon)
	{
		if (isNetGame == false) {
			return;
		}

		// Same achievement rules as the offline branch, applied on the device whose player was the
		// defender.
		for (int i = 0; i < attackCount; i++) {

			if (defenderWon [i] && defender == GameManager.game.devicePlayer.idxPlayer) {
				Data.achievements.a_defend5.IncrementAchievement (1, true);
				Data.achievements.a_defend10.IncrementAchievement (1, true);
				Data.achievements.a_defend15.IncrementAchievement (1, true);
			} else if (!defenderWon [i] && defender == GameManager.game.devicePlayer.idxPlayer) {
				Data.achievements.a_defend5.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
				Data.achievements.a_defend10.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
				Data.achievements.a_defend15.SetAchievementValue (0, true, true); // If you lose a battle, the achievement resets for this bonus.
			}

		}
	}

	/// <summary>
	/// Sent to All so the sender records the same pending move as every other device.
	/// </summary>
	public static void AttackPreUnitsMoved (Country countryBase, Country countryTarget, int countUnitsMoveMax)
	{
		if (isNetGame) {
			int idxCountryBase = Array.IndexOf (PackManager.map.countries, countryBase);
			int idxCountryTarget = Array.IndexOf (PackManager.map.countries, countryTarget);
			RPC_All ("RPC_AttackPreUnitsMoved", idxCountryBase, idxCountryTarget, countUnitsMoveMax);
		}
	}

	[PunRPC]
	void RPC_AttackPreUnitsMoved (int idxCountryBase, int idxCountryTarget, int countUnitsMoveMax)
	{
		// Only the upper bound is checked here; indices are expected to come from a matching map.
		if (isNetGame == false || idxCountryBase >= PackManager.map.countries.Length || idxCountryTarget >= PackManager.map.countries.Length) {
			return;
		}

		Country countryBase = PackManager.map.countries [idxCountryBase];
		Country countryTarget = PackManager.map.countries [idxCountryTarget];

		// Stores, on the target, where units come from and the maximum that may move into it after
		// the battle.
		countryTarget.unitsBattleCountryBase = countryBase;
		countryTarget.unitsBattleMoveMax = countUnitsMoveMax;
	}

	public static void Attack (Country countryA, Country countryB, Player playerAttack, Player playerDefense, int lossAttack, int lossDefense)
	{
		if (isNetGame && isGame) {
			int idxCountryA = Array.IndexOf (PackManager.map.countries, countryA);
			int idxCountryB = Array.IndexOf (PackManager.map.countries, countryB);
			int idxPlayerAttack = Array.IndexOf (GameManager.players.ToArray (), playerAttack);
			int idxPlayerDefense = Array.IndexOf (GameManager.players.ToArray (), playerDefense);

			// Players are turned into indices via their position in GameManager.players; receivers
			// rebuild state only from the attached player state string.
			RPC_Others ("RPC_Attack", idxCountryA, idxCountryB, idxPlayerAttack, idxPlayerDefense, lossAttack, lossDefense, GameState.players);
		}
	}

	[PunRPC]
	void RPC_Attack (int idxCountryA, int idxCountryB, int idxPlayerAttack, int idxPlayerDefense, int lossAttack, int lossDefense, string statePlayers)
	{
		if (isNetGame == false || isGame == false) {
			return;
		}

		GameState.players = statePlayers;
		UIManager.game.OnUpdateState ();
	}

	public static void CountriesConquered (Player player)
	{
		if (isNetGame && isGame) {
			// The conquered list is sent as map indices in list order, and the receiver rebuilds
			// it in the same order.
			int[] idxCountries = new int[player.countriesConquered.Count];
			for (int i = 0; i < idxCountries.Length; i++) {
				Country country = player.countriesConquered [i];
				idxCountries [i] = Array.IndexOf (PackManager.map.countries, country);
			}
			RPC_Others ("RPC_CountriesConquered", player.idxPlayer, idxCountries);
		}
	}

	[PunRPC]
	void RPC_CountriesConquered (int idxPlayer, int[] idxCountries)
	{
		if (isNetGame && isGame && idxPlayer < GameManager.players.Length) {
			Country[] countries = new Country[idxCountries.Length];
			for (int i = 0; i < countries.Length; i++) {
				countries [i] = PackManager.map.countries [idxCountries [i]];
			}
			// Replaces the player's list outright, so the receiver ends up with exactly the
			// sender's conquered countries.
			GameManager.players [idxPlayer].countriesConquered = new List<Country> (countries);
		}
	}

	#endregion

	#region Battle Details Services

    /// <summary>
    /// Sent without an isNetGame check, so it calls view.RPC whenever it is used; Init must have
    /// run first.
    /// </summary>
    public static void CountryColourBleed(Country target, Country invader, Vector3 oldColor)
    {
        int idxTarget = Array.IndexOf(PackManager.map.countries, target);
        int idxInvader = Array.IndexOf(PackManager.map.countries, invader);
        // The colour travels as a Vector3 of r, g, b; alpha is dropped and set back to 1 on the
        // receiver.
        RPC_Others("RPC_CountryColourBleed", idxTarget, idxInvader, oldColor);
    }

    [PunRPC]
    void RPC_CountryColourBleed(int idxTargetCountry, int idxInvaderCountry, Vector3 oldColor)
    {
        Country target = PackManager.map.countries[idxTargetCountry];
        Country invader = PackManager.map.countries[idxInvaderCountry];
        target.ColourBleed(invader, new Color(oldColor.x, oldColor.y, oldColor.z, 1f), true);
    }

    /// <summary>
    /// Sent without an isNetGame check; receivers act only when the cast display is connected.
    /// </summary>
    public static void MoveUnits(Country from, Country to)
    {
        int idxFrom = Array.IndexOf(PackManager.map.countries, from);
        int idxTo = Array.IndexOf(PackManager.map.countries, to);
        RPC_Others("RPC_MoveUnits", idxFrom, idxTo);
    }

    [PunRPC]
    void RPC_MoveUnits(int idxCountryFrom, int idxCountryTo)
    {
        // Only the cast display animates the move; a device without a cast connection ignores the
        // message.
        if (UIManagerCast.isConnected)
        {
            UIManagerCast.game.MoveUnits(PackManager.map.countries[idxCountryFrom], PackManager.map.countries[idxCountryTo]);
        }
    }

        #endregion
        #region FORTIFY

        public static void Fortify (Country countryA, Country countryB, int countUnits)
	{
		if (isNetGame) {
			int idxCountryA = Array.IndexOf (PackManager.map.countries, countryA);
			int idxCountryB = Array.IndexOf (PackManager.map.countries, countryB);
			// As with deploy and attack, receivers take the attached player state string.
			RPC_Others ("RPC_Fortify", idxCountryA, idxCountryB, countUnits, GameState.players);
		}
	}

	[PunRPC]
	void RPC_Fortify (int idxCountryA, int idxCountryB, int countUnits, string statePlayers)
	{
		if (isNetGame) {
			GameState.players = statePlayers;
			UIManager.game.OnUpdateState ();
		}
	}

	#endregion

	#region REFRESH STATE

	public static void RefreshState ()
	{
		if (isNetGame) {
			// Sends both players and selection state so receivers match the sender's full board.
			RPC_Others ("RPC_RefreshState", GameState.players, GameState.selection);

			if (isNetGame && isGame && NetworkManager.isHost) {
				// Once a game is running, the host hides the room from Photon lobby listings so no
				// new players are offered it.
				PhotonNetwork.room.visible = false;
			}
		}
	}

	[PunRPC]
	void RPC_RefreshState (string statePlayers, string stateSelection)
	{
		// Without a loaded pack and map the state strings cannot be applied, so the update is
		// logged and dropped.
		if (isNetGame && PackManager.pack != null && PackManager.map != null) {
			GameState.players = statePlayers;
			GameState.selection = stateSelection;
			UIManager.game.OnUpdateState ();
		} else {
			Debug.LogError ("Can't refresh the state, no valid map, pack or netGame");
		}

		// Runs even when the state could not be applied, so the host still updates the session on
		// every refresh it receives.
		if (GameManager.session != null && NetworkManager.isHost) {
			GameManager.session.Update ();
		}
	}

	#endregion

	#region REFRESH PLAYERS

	/// <summary>
	/// Lighter than RefreshState: only the player state string is sent, and the selection is left
	/// as is.
	/// </summary>
	public static void RefreshPlayers ()
	{
		if (isNetGame) {
			RPC_Others ("RPC_RefreshPlayers", GameState.players);
		}
	}

	[PunRPC]
	void RPC_RefreshPlayers (string statePlayers)
	{
		if (isNetGame && PackManager.pack != null) {
			GameState.players = statePlayers;
			UIManager.game.OnUpdateState ();
		}
	}

	#endregion

	#region OnSetSpectator
	public static void SetSpectator ()
	{
		if (isNetGame) {
			// The RPC name matches the instance overload with an int parameter marked PunRPC, and
			// that overload runs on the receivers.
			RPC_Others ("SetSpectator", GameManager.game.devicePlayer.idxPlayer);
		}
	}

	[PunRPC]
	void SetSpectator (int spectatorPlayerIndex)
	{
		// Marks only the given index as spectator; the flag is never cleared here.
		if (isNetGame && PackManager.pack != null && spectatorPlayerIndex < GameManager.players.Length) {
			GameManager.players [spectatorPlayerIndex].isSpectator = true;
		}
	}
	#endregion

	public static void SyncPlayerTracking (Player playerAttack, Player playerDefense)
	{
		if (isNetGame) {
			// Each stats array is [statsLost, statsDefeated], and the receiver reads it in that
			// order.
			RPC_Others ("RPC_SyncPlayerTracking", playerAttack.idxPlayer, playerDefense.idxPlayer, new int[] { playerAttack.statsLost, playerAttack.statsDefeated }, new int[] { playerDefense.statsLost, playerDefense.statsDefeated });
		}
	}

	[PunRPC]
	void RPC_SyncPlayerTracking (int idxPlayerAttack, int idxPlayerDefense, int[] statsPlayerAttack, int[] statsPlayerDefense)
	{
		if (isNetGame && idxPlayerAttack < GameManager.players.Length && idxPlayerDefense < GameManager.players.Length) {
			// Index 1 is defeated and index 0 is lost, matching the packing in SyncPlayerTracking.
			GameManager.players [idxPlayerAttack].statsDefeated = statsPlayerAttack [1];
			GameManager.players [idxPlayerAttack].statsLost = statsPlayerAttack [0];

			GameManager.players [idxPlayerDefense].statsDefeated = statsPlayerDefense [1];
			GameManager.players [idxPlayerDefense].statsLost = statsPlayerDefense [0];
		}
	}

	#region VIBRATE

	/// <summary>
	/// A player on this device vibrates directly; otherwise the message goes out and only the
	/// device owning that player vibrates.
	/// </summary>
	public static void Vibrate (Player player)
	{
		if (isNetGame) {
			if (player.isDevice) {
				GameAnnouncement.VibrateThisPlayer (player);
			} else {
				RPC_Others ("RPC_Vibrate", player.idxPlayer);
			}
		}
	}

	[PunRPC]
	void RPC_Vibrate (int idxPlayer)
	{
		if (isNetGame && idxPlayer < GameManager.players.Length) {
			Player player = GameManager.players [idxPlayer];
			if (player.isDevice) {
				GameAnnouncement.VibrateThisPlayer (GameManager.players [idxPlayer]);
			}
		}
	}

	#endregion

	#region GAME START

	//--
	// Host SYNC all networkPlayers and start the game on all devices.
	//   
	//--
	public static void Start (Player[] players)
	{
		if (NetworkManager.isConnected) {

			// Only the host starts the game; the room's player list must be non-empty.
			if (NetworkManager.isHost && PhotonNetwork.playerList.Length > 0) {

				Debug.Log ("[NetworkRisk.Start] Host | Start Multiplayer | Total Players: " + players.Length);

                // The room is hidden before starting so no one else can find and join it
                // mid-setup.
                PhotonNetwork.room.visible = false;
				// One seed drives setup here and on every receiver through StartBasic, so random
				// setup matches on all devices.
				int seed = UnityEngine.Random.Range (int.MinValue, int.MaxValue);
				GameManager.Start (seed, true, players);
				UIManager.game.announcement.Open (GameAnnouncement.eType.getReady, GameManager.game.player);
				// Buffered so a device that joins or rejoins the room later still receives the
				// start. The setup, players and selection strings are captured after
				// GameManager.Start, so they carry the host's finished setup.
				RPC_Others (true, "rpc_Start", seed, GameState.setup, GameState.players, GameState.selection);
                PlayerSelectScreen.FadeDelayedIntoGame(() => { UIManager.Goto(BaseScreen.eState.game, true, false); });

			} else {
				Debug.LogWarning ("NetRisk: We need at least one other player to join our game");
			}
		} else {
			Debug.LogWarning ("NetRisk: we are not connected to the photon network");
		}
	}

	[PunRPC]
	void rpc_Start (int seed, string stateSetup, string statePlayers, string stateSelection)
	{
		if (isNetGame) {

			// Once the start arrives the automatch back button is hidden, so the player cannot
			// leave while the game loads.
			if (UIManager.current.state == BaseScreen.eState.multiplayerAutomatch) {
				UIManager.multiplayerAutomatch.SetBackButtonVisibility (false);
			}
			PlayerSelectScreen.FadeDelayedIntoGame (() => {
				// Checked again inside the callback because the connection may drop during the
				// fade.
				if (isNetGame) {
					GameState.setup = stateSetup;
					GameState.players = statePlayers;

					bool isInGame = false;
					// A device not in the host's player list, for example one that joined the room
					// late, cannot play and gets the game cancelled instead.
					foreach (Player player in GameManager.players) {
						if (player.deviceId == Settings.deviceID) {
							isInGame = true;
							break;
						}
					}

					if (isInGame) {
						// Players state is written before StartBasic and again after it, so the
						// host's snapshot is what remains in place once setup runs.
						GameManager.StartBasic (seed, PackManager.map.countries, GameManager.players);

						GameState.selection = stateSelection;
						GameState.players = statePlayers;

						UIManager.Goto (BaseScreen.eState.game, true, false);
						UIManager.game.announcement.Open (GameAnnouncement.eType.getReady, GameManager.game.player);

						// A units-received message that came in before the player list existed is
						// shown now that the game is running.
						if (cachedMessageUnitsReceived != null) {
							Debug.Log ("Has cachedMessageUnitsReceived!");
							cachedMessageUnitsReceived.Open ();
							cachedMessageUnitsReceived = null;
						}

					} else {

						CancelGame (Data.copy.popup_automatchPlayerNotInGame);
					}

				}
			});

		}
	}

	#endregion

	#region UNITS ANNOUNCEMENT

	public static void ShowReceivedUnits (Player player, int countriesBonus, int countriesCount, int[] continentBonuses, string[] continentNames)
	{
		if (isNetGame && GameManager.game != null) {
			float random = UnityEngine.Random.value;
			// Continent names go over as one '|'-joined string and are split back on the receiver,
			// so a name must not contain '|'.
			RPC_Others (
                                        "RPC_ShowReceivedUnits",
                                        player.idxPlayer,
                                        countriesBonus,
                                        countriesCount,
                                        continentBonuses,
                                        string.Join("|", continentNames),
                                        random);
		}
	}

	[PunRPC]
	void RPC_ShowReceivedUnits (int idxPlayer, int countriesBonus, int countriesCount, int[] continentBonuses, string continentNamesJoined, float random)
	{

		string[] continentNames = continentNamesJoined.Split ('|');

		if (isNetGame) {
			// Accepted on the game screen and on the lobby and matchmaking screens, since the
			// message can arrive before the receiver has switched to the game.
			if (UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.settingsPlayers || UIManager.current.state == BaseScreen.eState.multiplayerAutomatch || UIManager.current.state == BaseScreen.eState.multiplayerGames) {
				// With one player or none the game has not been built yet, so the message is
				// cached for rpc_Start to open; a later message replaces an earlier one.
				if (GameManager.players.Length <= 1) {
					cachedMessageUnitsReceived = new NetworkUnitsReceivedMessage (idxPlayer, countriesBonus, countriesCount, continentBonuses, continentNames);
					return;
				}
				// Opens the announcement for the first player with a matching index and stops; if
				// none matches, nothing is shown and nothing is logged.
				foreach (Player player in GameManager.players) {
					if (player.idxPlayer == idxPlayer) {
						UIManager.game.announcement.Open (
                                                           GameAnnouncement.eType.unitsReceived, 
                                                           player, 
                                                           0, 
                                                           new GameAnnouncementUnitsReceived (
                                                           player,
                                                           countriesBonus,
                                                           countriesCount,
                                                           continentBonuses,
                                                           continentNames)
                                                          );

                        
                                return;
					}
				}
			} else {
				Debug.Log ("[RPC-GET]  Can't show units received. Because: " + UIManager.current.state + ", isNetGame? " + isNetGame + ", players: " + GameManager.players.Length);
			}
		} else {
			Debug.Log ("[RPC-GET]  Can't show units received. Because: " + UIManager.current.state + ", isNetGame? " + isNetGame + ", players: " + GameManager.players.Length);
		}
	}

	#endregion

	#region ANNOUNCEMENTS

	public static void ShowAnnoucement (GameAnnouncement.eType type, Player player)
	{
		ShowAnnoucement (type, player, 0);
	}

	public static void ShowAnnoucement (GameAnnouncement.eType type, Player player, int countCards)
	{
		if (isNetGame) {
			// The enum goes as its name string, so both sides must have the same member names.
			RPC_Others ("RPC_ShowAnnoucement", type.ToString (), player.idxPlayer, countCards);
		}
	}

	[PunRPC]
	void RPC_ShowAnnoucement (string eType, int idxPlayer, int countCards)
	{
		if (isNetGame && UIManager.current.state == BaseScreen.eState.game) {
			// Parses the name back to the enum; an unknown name makes Enum.Parse throw.
			GameAnnouncement.eType type = (GameAnnouncement.eType)(int)Enum.Parse (typeof(GameAnnouncement.eType), eType);
            
			if (idxPlayer < GameManager.players.Length) {
				UIManager.game.announcement.Open (type, GameManager.players [idxPlayer]);
			}
		}
	}

	#endregion

	#region GAME END

	public static void EndGameWinner (Player playerWinner)
	{
		if (isNetGame) {
			// Buffered to All, so every device, including the sender and any that rejoin, runs the
			// end sequence.
			RPC_All (true, "RPC_EndGameWinner", playerWinner.idxPlayer);
		}
	}

	[PunRPC]
	void RPC_EndGameWinner (int idxPlayerWinner)
	{
		// Also accepted on the end screen, which is sent back to the game screen below so the
		// results spinner shows over the game.
		if (isNetGame && (UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd)) {
			// Set before the UI is torn down; RPC_ShowGameEnd clears it once the host has reported
			// the results.
			GameManager.isProcessingResults = true;

			UIManager.game.ForceCloseAllUi ();
			UIManager.game.attackDices.Hide ();
			UIManager.game.status.Hide ();
			UIManager.game.announcement.Reset ();
			UIManager.game.action.ClearScreen ();
			UIManager.game.action.TriggerArrowsClear (false);

			if (UIManager.current.state == BaseScreen.eState.gameEnd) {
				UIManager.Goto (BaseScreen.eState.game, false, false);
			}

			UIManager.overlay.spinner.Open (true, true, Data.copy.ui_spinner_gameEnd_processResults);

			// Only the host reports results; if the index matches no player, playerWinner stays
			// null.
			if (NetworkManager.isHost) {
				Player playerWinner = null;
				foreach (Player player in GameManager.players) {
					if (player.idxPlayer == idxPlayerWinner) {
						playerWinner = player;
						break;
					}
				}
				Main.CoroutineStart (SendGameEnd (playerWinner));
			}
		}
	}

	/// <summary>
	/// Host-side report: waits for any pending server call, ends the session with the ranking,
	/// pauses, then tells every device to show the end screen.
	/// </summary>
	static IEnumerator SendGameEnd (Player playerWinner)
	{
		bool wasBusy = false;
		int abortLoops = 0;

		// Polls once per real second. After the sixth wait abortLoops passes 5, the last server
		// call is aborted and the count starts again. Example: busy for 6 s means one abort on the
		// sixth check.
		while (Server.isBusy) {
			wasBusy = true;
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (1));

			abortLoops++;
			if (abortLoops > 5) {
				abortLoops = 0;
				Server.AbortLastCall ();
			}
		}

		GameManager.session.End (GameManager.GetPlayerRanking (playerWinner));

		// A shorter pause if the server was already waited on, otherwise 3 s before the end screen
		// is shown.
		float delay = wasBusy ? 1f : 3f;
		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (delay));

		// Buffered so a device that rejoins after the game ends still reaches the end screen.
		RPC_All (true, "RPC_ShowGameEnd", playerWinner.idxPlayer);
	}

	[PunRPC]
	void RPC_ShowGameEnd (int idxPlayerWinner)
	{
		if (isNetGame) {
			foreach (Player player in GameManager.players) {
				if (player.idxPlayer == idxPlayerWinner) {

					// Only logged; the end screen is set up whether or not this device's player
					// owns any country.
					if (GameManager.game.player.countriesOwn.Length == 0) {
						Debug.Log ("[RPC_ShowGameEnd] No Countries Own");
					}

					GameManager.isProcessingResults = false; // we are done reporting so its ok to show the endgame screen

					UIManager.gameEnd.SetupWinner (player);
					break;
				}
			}
		}
	}

	#endregion

	#region GAME PAUSED

	public static void SetPause (int idxPlayer, bool isPaused)
	{
		if (isNetGame) {
			// Buffered, so a device that rejoins learns the latest pause state through the replay.
			RPC_Others (true, "RPC_SetPause", idxPlayer, isPaused);
		}

		// The unpause news item shows on this device too, since RPC_Others does not run the
		// handler here.
		if (!isPaused) {
			UIManagerCast.game.news.SetNewsMessage (Data.newsCategories.connectivity_unpaused, GameManager.players [idxPlayer]);
		}

	}

	[PunRPC]
	void RPC_SetPause (int idxPlayer, bool isPaused)
	{
		if (isNetGame) {

			// Pause applies only on the game screen; a device still on the games list just logs
			// the message.
			if (UIManager.current.state == BaseScreen.eState.game) {
				if (idxPlayer < GameManager.players.Length) {
					UIManager.game.pause.SetPause (GameManager.players [idxPlayer], isPaused);


					if (!isPaused) {
						UIManagerCast.game.news.SetNewsMessage (Data.newsCategories.connectivity_unpaused, GameManager.players [idxPlayer]);
					}
				}
			} else if (UIManager.current.state == BaseScreen.eState.multiplayerGames) {
				Debug.Log ("Reconnecting.... waiting for pause?");
			}
		}
	}

	#endregion

	#region EMOJI

	public static void ShowEmoji (int idxPlayer, int idxEmoji)
	{
		if (isNetGame) {
			RPC_Others ("RPC_ShowEmoji", idxPlayer, idxEmoji);
		}

		// The news entry is created locally as well, so every device logs the mood change once.
		NewsEmoji (idxPlayer, idxEmoji);
	}

	[PunRPC]
	void RPC_ShowEmoji (int idxPlayer, int idxEmoji)
	{

		// Off the game screen the emoji is dropped, so the player's stored smiley is not updated
		// either.
		if (UIManager.current.state != BaseScreen.eState.game) {
			return;
		}

		foreach (Player player in GameManager.players) {
			if (player.idxPlayer == idxPlayer) {
				player.idxSmiley = idxEmoji;
				UIManager.game.players.OnUpdateState ();
				UIManager.game.footer.ShowEmojiAlert (player, idxEmoji);
                
				if (UIManagerCast.isConnected) {
					UIManagerCast.game.SetPlayerEmoji (player, idxEmoji);
				}

				NewsEmoji (idxPlayer, idxEmoji);
				break;
			}
		}
	}

	/// <summary>
	/// Every call bumps the per-turn mood counter. Index 0–7 then picks a category; any other index
	/// gives only the counter message.
	/// </summary>
	static void NewsEmoji (int idxPlayer, int idxEmoji)
	{
		NewsStatistics.moodChangesThisTurn++;
		UIManagerCast.game.news.SetNewsMessage (Data.newsCategories.mood_keepsChanging, GameManager.players [idxPlayer], NewsStatistics.moodChangesThisTurn);

		DNewsCategory category = null;
		switch (idxEmoji) {
		case 0:
			category = Data.newsCategories.mood_Angry;
			break;
		case 1:
			category = Data.newsCategories.mood_Happy;
			break;
		case 2:
			category = Data.newsCategories.mood_Neutral;
			break;
		case 3:
			category = Data.newsCategories.mood_Sad;
			break;
		case 4:
			category = Data.newsCategories.mood_Shock;
			break;
		case 5:
			category = Data.newsCategories.mood_Concerned;
			break;
		case 6:
			category = Data.newsCategories.mood_Taunt;
			break;
		case 7:
			category = Data.newsCategories.mood_Triumph;
			break;
		}

		if (category != null) {
			UIManagerCast.game.news.SetNewsMessage (category, GameManager.players [idxPlayer]);
		}

    }

    #endregion

    #region ALLIANCES

    /// <summary>
    /// The next several requests go to all other devices; each handler acts only if its device
    /// player is the addressed idxPlayerTo.
    /// </summary>
    public static void SendAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_SendAllianceRequest", idxPlayerFrom, idxPlayerTo);
        }
    }

    [PunRPC]
    void RPC_SendAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        if (UIManager.current.state != BaseScreen.eState.game)
            return;

        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        // The callback runs only if the sender's index belongs to a known player.
        foreach (Player player in GameManager.players)
        {
            if (player.idxPlayer == idxPlayerFrom)
            {
                UIManager.game.players.OnAllianceRequestReceived(idxPlayerFrom);
            }
        }
    }

    public static void SendAttackRequest(int idxPlayerFrom, int idxPlayerTo, int idxPlayerToAttack)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_SendAttackRequest", idxPlayerFrom, idxPlayerTo, idxPlayerToAttack);
        }
    }

    [PunRPC]
    void RPC_SendAttackRequest(int idxPlayerFrom, int idxPlayerTo, int idxPlayerToAttack)
    {
        if (UIManager.current.state != BaseScreen.eState.game)
            return;

        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        UIManager.game.players.OnAttackRequest(idxPlayerFrom, idxPlayerToAttack);
    }

    public static void AcceptAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_AcceptAllianceRequest", idxPlayerFrom, idxPlayerTo);
        }

        // The "alliance formed" news item appears on the sender and on every receiver, while the
        // accept callback runs only on the addressed player.
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_allianceFormed);
    }

    [PunRPC]
    void RPC_AcceptAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_allianceFormed);

        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        UIManager.game.players.OnAllianceRequestAccepted(idxPlayerFrom);
    }

    public static void RejectAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_RejectAllianceRequest", idxPlayerFrom, idxPlayerTo);
        }
    }

    [PunRPC]
    void RPC_RejectAllianceRequest(int idxPlayerFrom, int idxPlayerTo)
    {
        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        UIManager.game.players.OnAllianceRequestRejected(idxPlayerFrom);
    }

    public static void BreakAlliance(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_BreakAlliance", idxPlayerFrom, idxPlayerTo);
        }

        // The per-turn counter and both news items repeat on every device, so each device's
        // counter tracks every alliance broken this turn.
        NewsStatistics.alliancesBrokenThisTurn++;
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_multipleAlliancesBroken, NewsStatistics.alliancesBrokenThisTurn);

        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_allianceBroken);
    }

    [PunRPC]
    void RPC_BreakAlliance(int idxPlayerFrom, int idxPlayerTo)
    {
        NewsStatistics.alliancesBrokenThisTurn++;
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_multipleAlliancesBroken, NewsStatistics.alliancesBrokenThisTurn);

        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.comms_allianceBroken);

        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        // The breaker's colour index picks both the tooltip hex colour and the colour-name copy in
        // the notification text.
        Player player = GameManager.players[idxPlayerFrom];
        string colorHex = Config.hexPlayerColorTooltip[player.idxColor];
        string copy = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, Data.notifications.gameNotification_allianceBroken.Vars(colorHex, copy), showTick: false, showCross: false, callback: null);
        UIManager.game.players.OnAllianceBroken(idxPlayerFrom);
    }

    #endregion

    #region IGNORE

    public static void IgnorePlayer(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_IgnorePlayer", idxPlayerFrom, idxPlayerTo);
        }
    }

    [PunRPC]
    void RPC_IgnorePlayer(int idxPlayerFrom, int idxPlayerTo)
    {
        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        // The same OnIgnored callback handles both directions; the bool says whether ignoring
        // starts or ends.
        UIManager.game.players.OnIgnored(idxPlayerFrom, true);
    }

    public static void UnIgnorePlayer(int idxPlayerFrom, int idxPlayerTo)
    {
        if (isNetGame)
        {
            RPC_Others("RPC_UnIgnorePlayer", idxPlayerFrom, idxPlayerTo);
        }
    }

    [PunRPC]
    void RPC_UnIgnorePlayer(int idxPlayerFrom, int idxPlayerTo)
    {
        if (GameManager.game.devicePlayer.idxPlayer != idxPlayerTo)
        {
            return;
        }

        UIManager.game.players.OnIgnored(idxPlayerFrom, false);
    }

    #endregion

    #region NEWS

    public static void SendNewsMessage(DNewsCategory newsCategory, string playerName, int color, string continent, int value)
    {
        if (isNetGame)
        {
            // The category goes by its ID string, and the receiver looks it up in
            // Data.newsCategories; both sides need the same category set.
            RPC_Others("RPC_SendNewsMessage", newsCategory.id, playerName, color, continent, value);
        }
    }

    [PunRPC]
    void RPC_SendNewsMessage(string newsCategory, string playerName, int color, string continent, int value)
    {
        UIManagerCast.game.news.SetNewsMessage(Data.newsCategories[newsCategory], value, playerName, color, continent);
    }

    #endregion

    #region TRADE CARDS

    public static void PlayerTradedCards(Player player, int bonusTroops)
    {
        // An AI trade is shown locally here; the network message then shows it on the other
        // devices under the player's colour index.
        if (player.isAi)
        {
            UIManager.game.players.OnPlayerTradedCards(player.idxColor, bonusTroops);
        }

        if (isNetGame)
        {
            RPC_Others("RPC_PlayerTradedCards", player.idxColor, bonusTroops);
        }
    }

    [PunRPC]
    void RPC_PlayerTradedCards(int idxColor, int bonusTroops)
    {
        UIManager.game.players.OnPlayerTradedCards(idxColor, bonusTroops);
    }

    #endregion

    #region GAME START CONFIRMATION

    /// <summary>
    /// Records whether this device is host as the phase begins; ValidatePlayers treats a later
    /// mismatch as a host change.
    /// </summary>
    public static void StartConfirmationPhase()
	{
		_confirmationPhaseEnded = false;
		_confirmationHost = NetworkManager.isHost;
	}

	public static void EndConfirmationPhase()
	{
		_confirmationPhaseEnded = true;

		if (isNetGame && NetworkManager.isHost)
		{
			// give the network some wiggle in case a player hits the deploy soon
			DOVirtual.DelayedCall(3f, ValidatePlayers, true);
		}
	}

	/// <summary>
	/// Sends this device's ID to the host, which marks the matching player as ready; before the
	/// phase is validated, that flag is the only proof a player is present.
	/// </summary>
	public static void ConfirmInGamePlayer()
	{
		if (isNetGame)
		{
			RPC_Host("RPC_ConfirmInGamePlayer", Settings.deviceID);
		}
	}

	[PunRPC]
	void RPC_ConfirmInGamePlayer(string deviceID)
	{
		if (isNetGame && NetworkManager.isHost)
		{
			foreach (Player player in GameManager.players)
			{
				if (player.deviceId == deviceID)
				{
					player.respondedOkStart = true;
				}
			}
		}
	}

	/// <summary>
	/// Host-side check after the confirmation delay. A host that took over mid-phase cancels for
	/// everyone; full confirmation starts normally; otherwise enough humans must have confirmed to
	/// start without the rest.
	/// </summary>
	static void ValidatePlayers()
	{
		if (isNetGame && NetworkManager.isHost)
		{
			// The flag recorded at phase start is false, yet this device is now host, which shows
			// the host changed during the phase, so every device cancels with the host-left
			// message.
			if (!_confirmationHost)
			{
				RPC_All("RPC_CancelOnlineGame", string.Empty, true);
			}
			else if (ArePlayersConfirmed())
			{
				StartOnlineGame();
			}
			else
			{
				int countConfirmed = 0;
				int countHuman = 0;
				List<Player> inactivePlayers = new List<Player>();

				foreach (Player player in GameManager.players)
				{
					if (player.isAi == false)
					{
						countHuman++;

						if (player.respondedOkStart == false)
						{
							inactivePlayers.Add(player);
						}
					}

					// Counts every player flagged as confirmed, AI or human, while countHuman and
					// the inactive list cover humans only.
					if (player.respondedOkStart)
					{
						countConfirmed++;
					}
				}

				Debug.Log("[ValidatePlayers] Human Count: " + countHuman + " | Confirmed Count: " + countConfirmed + " | Minimum Needed: " + GetMininumHumanCount(countHuman));
                
				// Example: 5 humans with 3 confirmed meets the minimum of 3, so the game starts
				// and the 2 silent players are passed along as inactive; with 2 confirmed every
				// device cancels.
				if (countConfirmed >= GetMininumHumanCount(countHuman))
				{
					StartOnlineGame(inactivePlayers);
				}
				else
				{
					// An empty device ID cancels on every device and picks the "not enough human
					// players" message.
					RPC_All("RPC_CancelOnlineGame", string.Empty, false);
				}
			}
		}
	}

	static bool ArePlayersConfirmed()
	{
		bool result = false;

		int countConfirmed = 0;
		int countHuman = 0;

		foreach (Player player in GameManager.players)
		{
			if (player.respondedOkStart)
			{
				countConfirmed++;
			}

			if (player.isAi == false)
			{
				countHuman++;
			}
		}

		// At least two confirmations, and no fewer than the human count. Example: 3 humans and 1
		// AI need 3 confirmations; a lone human never passes.
		if (countConfirmed >= 2 && countConfirmed >= countHuman)
		{
			result = true;
		}

		return result;
    }

    /// <summary>
    /// Maps the human count to how many must confirm: 2→2, 3→2, 4→3, 5→3, 6→4; any other count
    /// keeps the default of 2.
    /// </summary>
    static int GetMininumHumanCount(int humanCount)
    {
        int count = 2;

        switch (humanCount)
            {
            case 2: 
                count = 2;
                break;
            case 3:
                count = 2;
                break;
            case 4:
                count = 3;
                break;
            case 5:
                count = 3;
                break;
            case 6:
                count = 4;
                break;
            }

        return count;
    }

	static void StartOnlineGame(List<Player> inactivePlayers = null)
	{
		if (isNetGame && NetworkManager.isHost)
		{
			// build inactive player list
			bool inactivePlayersContainsLocalPlayer = false;

			// Collects inactive device IDs as a comma-separated list; the trailing comma is then
			// removed.
			StringBuilder playersString = new StringBuilder();

			if (inactivePlayers != null)
			{
				foreach (Player player in inactivePlayers)
				{
					if (player.deviceId == Settings.deviceID)
					{
						inactivePlayersContainsLocalPlayer = true;
					}

					playersString.Append(player.deviceId + ",");
				}
				if (playersString.Length > 0)
				{
					playersString.Remove(playersString.Length - 1, 1);
				}
			}

			// If the host itself never confirmed, the session is started by the first confirmed
			// player through RPC_StartGameSession, rather than by the host.
			if (inactivePlayersContainsLocalPlayer)
			{
				string candidateActiveDeviceId = string.Empty;

				foreach (Player player in GameManager.players)
				{
					if (player.respondedOkStart)
					{
						candidateActiveDeviceId = player.deviceId;
						break;
					}
				}

				if (candidateActiveDeviceId != string.Empty)
				{
					RPC_All("RPC_StartGameSession", candidateActiveDeviceId, playersString.ToString());
				}
				else
				{
					// can't start game, even the host didn't confirm, but is an inactive person
					RPC_All("RPC_CancelOnlineGame", string.Empty, false);
				}
			}
			else
			{
				// normal path, continue start session
				if (UIManager.current.state == BaseScreen.eState.game && GameManager.game != null)
				{
					// Normal path: the host starts the session tracking straight away, passing the
					// inactive players, or null when everyone confirmed.
					GameManager.session.Start(true, inactivePlayers);
				}
			}

			if (inactivePlayers != null)
			{
				// Sent to All: each silent player's own device cancels its game, while every other
				// device turns that player into AI.
				foreach (Player player in inactivePlayers)
				{
					// cancel the game on their side too
					RPC_All("RPC_CancelOnlineGame", player.deviceId, false);
				}
			}

			// Each confirmed device gets its own RPC_StartGame, and the handler acts only on the
			// device whose ID matches.
			foreach (Player player in GameManager.players)
			{
                if (player.respondedOkStart) {
                    RPC_All ("RPC_StartGame", player.deviceId);
                }
			}
		}
	}

	[PunRPC]
	void RPC_CancelOnlineGame(string deviceID = "", bool didHostChange = false)
	{
		bool cancelGame = true;
		bool hasChanged = false;

		// An ID for some other device means a player is being replaced, not a cancel for this
		// device.
		if (deviceID != string.Empty && deviceID != Settings.deviceID)
		{
			// do not cancel the game for all other players
			cancelGame = false;

			// this happens when only the host player started, so we will mark the missing ones as replaced by AI
			foreach (Player player in GameManager.players)
			{
				if (player.deviceId == deviceID)
				{
					// The player is cleared to user 0 and set up as an expert bot of the game's
					// automated type.
					player.userId = 0;
					AI.Type aiType = GameManager.game.GetAutomatedBotType();
                    player.SetupAI(aiType, AI.Difficulty.expert);

                    // If the host is replacing the first player, the turn is handed to that player
                    // again as AI, and the change is pushed out with RefreshState.
                    if (NetworkManager.isHost && player == GameManager.players[0])
					{
						hasChanged = true;
						GameManager.game.SetPlayer(player, "Start", "Player didn't confirm, turning into AI and its the first player to play");
					}
				}
			}
		}

		if (cancelGame)
		{
			// Message choice: a host change wins; otherwise an empty ID means too few humans, and
			// an ID naming this device means it failed to confirm.
			DTranslation message = didHostChange ? Data.copy.popup_gameHostLeftBeforeStart : (deviceID == string.Empty ? Data.copy.popup_gameNotEnoughHumanPlayers : Data.copy.popup_gamePlayerNotConfirmed);
			CancelGame(message);
		}
		else if (hasChanged)
		{
			RefreshState();
		}
	}

	/// <summary>
	/// Clears local game state and the in-progress flag before leaving the room and returning to
	/// the games list, so the cancelled game is not resumed.
	/// </summary>
	static void CancelGame(DTranslation message)
	{
		GameManager.ClearGameState();
		Settings.gameInProgress = false;
		UIManager.overlay.popup.Close();
		UIManager.overlay.popup.Open(OverlayPopup.eType.error, message);
		NetworkManager.Leave(true);
		UIManager.Goto(BaseScreen.eState.multiplayerGames, false, true);
	}

	[PunRPC]
	void RPC_StartGameSession(string deviceID, string inactiveDevices)
	{
		if (deviceID == Settings.deviceID)
		{
			// we were the candidate that will tell the session to track this game

			List<Player> inactivePlayers = new List<Player>();
			// IDs come from StartOnlineGame's comma list; an empty list string splits into one
			// empty entry.
			string[] inactiveDeviceIds = inactiveDevices.Split(',');

			foreach (Player player in GameManager.players)
			{
				if (inactiveDeviceIds.Contains(player.deviceId))
				{
					inactivePlayers.Add(player);
				}
			}
            
			if (UIManager.current.state == BaseScreen.eState.game && GameManager.game != null)
			{
				GameManager.session.Start(true, inactivePlayers);
			}
		}
	}

	[PunRPC]
	void RPC_StartGame(string deviceID)
	{
		if (deviceID == Settings.deviceID)
		{
            // Both start hooks run only if this device is on the game screen with a game loaded;
            // otherwise the message is ignored.
            if (UIManager.current.state == BaseScreen.eState.game && GameManager.game != null)
			{
				GameManager.GameStarted();
				UIManager.game.announcement.ReadyForGame();
			}
		}
	}

	public static void ShowTurnedIntoAIMessage(string names)
	{
		RPC_All("RPC_ShowTurnedIntoAIMessage", names);
	}

	[PunRPC]
	void RPC_ShowTurnedIntoAIMessage(string names)
	{
		// Names are comma-separated. Devices whose player name is in the list get no popup; others
		// see singular copy for one name, plural copy for two, and no popup for three or more.
		List<string> hasName = new List<string>(names.Split(','));

		if (hasName.Contains(Settings.name) == false)
		{
			DTranslation copy = null;
			if (hasName.Count == 1)
			{
				copy = Data.copy.popup_gamePlayerTurnedAI;
			}
			else if (hasName.Count == 2)
			{
				copy = Data.copy.popup_gamePlayersTurnedAI;
			}

			if (copy != null)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.info, copy, hasName.ToArray());
			}
		}
	}

	#endregion

	#region QUIT GAME

	public static void QuitGame(System.Action<bool> OnConfirmQuit)
	{
		if (isNetGame)
		{
			// The callback waits for either enough quit replies or the 2 s timeout, whichever
			// comes first.
			_OnConfirmQuit = OnConfirmQuit;
			RPC_Others(true, "RPC_QuitGame", GameManager.game.devicePlayer.idxPlayer);

			// Timeout fallback: if not enough replies arrive, OnQuitGameTimedOut decides from the
			// current screen.
			DOVirtual.DelayedCall(2f, OnQuitGameTimedOut, true);
		}
		else
		{
			// Offline, quitting is confirmed at once.
			OnConfirmQuit(true);
		}
	}

	static void OnQuitGameTimedOut()
	{
		if (_OnConfirmQuit != null)
		{
			// The quit counts as done if this device is still on the game or end screen; after
			// that the callback is cleared so late replies do nothing.
			bool hasQuit = UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd;
			_OnConfirmQuit(hasQuit);
			_OnConfirmQuit = null;
		}
	}

	[PunRPC]
	void RPC_QuitGame(int idxPlayer)
	{
		if (isNetGame)
		{
			if (UIManager.current.state != BaseScreen.eState.game)
			{
				return;
			}

			if (idxPlayer >= GameManager.players.Length || GameManager.game == null || GameManager.game.devicePlayer == null)
			{
				return;
			}

			// Marks the quitting player on this device, then replies with this device's player
			// index; the reply goes to all others but only the quitter acts on it.
			GameManager.players[idxPlayer].isQuit = true;
			UIManager.game.players.OnPlayerQuit(idxPlayer);

			RPC_Others(true, "RPC_QuitGameResponse", idxPlayer, GameManager.game.devicePlayer.idxPlayer);
        }
    }

	[PunRPC]
	void RPC_QuitGameResponse(int idxPlayerTarget, int idxPlayerSource)
	{
		// Acts only while a quit is pending and only on the device that asked.
		if (isNetGame && _OnConfirmQuit != null && GameManager.game.devicePlayer.idxPlayer == idxPlayerTarget)
		{
			if (idxPlayerSource < GameManager.players.Length)
			{
				GameManager.game.devicePlayer.countQuitBlessing++;
			}

			int countNotQuit = 0;
			foreach (Player player in GameManager.players)
			{
				if (player.isAi == false && player.isConnectionLost == false && player.photonPlayer != null && player.isQuit == false)
				{
					countNotQuit++;
				}
			}

			// countNotQuit counts connected humans not marked quit, less one. Example: 4 counted
			// means 3 replies confirm the quit; the callback then clears so the timeout does
			// nothing.
			if (GameManager.game.devicePlayer.countQuitBlessing >= countNotQuit - 1)
			{
				_OnConfirmQuit(true);
				_OnConfirmQuit = null;
			}
		}
	}

	#endregion

	#region BATTLE DETAILS

	public static void TriggerExplosion(Vector3 pos, Color color, bool isBig)
	{
		if (isNetGame)
		{
			// Colours go over as 24-bit hex strings and are rebuilt on the receiver, so alpha is
			// not carried.
			RPC_Others("RPC_TriggerExplosion", pos, ToolsColor.ColorToHex_24bit(color), isBig);
		}
	}

	[PunRPC]
	void RPC_TriggerExplosion(Vector3 pos, string hexColor, bool isBig)
	{
		if (isNetGame)
		{
			// Drawing happens only while the game screen is current; the false argument tells the
			// action layer the trigger came from the network.
			if (UIManager.current.state == UIManager.game.state)
			{
				UIManager.game.action.TriggerExplosion(false, pos, ToolsColor.HexToColor_24bit(hexColor), isBig);
			}
		}
	}

	public static void TriggerSelection(params Country[] countries)
	{
		if (isNetGame)
		{
			// Countries are sent by name here rather than by index; an empty call sends an empty
			// string.
			string[] countryNames = new string[countries.Length];
			for (int i = 0; i < countries.Length; i++)
			{
				countryNames[i] = countries[i].name;
			}

			RPC_Others("RPC_TriggerSelection", string.Join(",", countryNames));
		}
	}

	[PunRPC]
	void RPC_TriggerSelection(string countryNamesJoinedCompressed)
	{
		string countryNamesJoined = countryNamesJoinedCompressed;

		if (isNetGame)
		{
			if (UIManager.current.state == UIManager.game.state)
			{
				// An empty string is turned into an empty array, since Split would give one empty
				// name; that clears the selection.
				string[] countryNames = countryNamesJoined == string.Empty ? new string[0] : countryNamesJoined.Split(',');
				Country[] countries = new Country[countryNames.Length];

				for (int i=0; i < countryNames.Length; i++)
				{
					// Linear name search over the map; a name with no match leaves a null entry in
					// the array.
					foreach (Country country in PackManager.map.countries)
					{
						if (country.name == countryNames[i])
						{
							countries[i] = country;
							break;
						}
					}
				}

				UIManager.game.action.TriggerSelection(false, countries);
			}
		}
	}

	public static void TriggerLabel(Vector3 pos, string copy, Color color)
	{
		if (isNetGame)
		{
			RPC_Others("RPC_TriggerLabel", pos, copy, ToolsColor.ColorToHex_24bit(color));
		}
	}

	[PunRPC]
	void RPC_TriggerLabel(Vector3 pos, string copy, string hexColor)
	{
		if (isNetGame)
		{
			if (UIManager.current.state == UIManager.game.state)
			{
				UIManager.game.action.TriggerLabel(false, pos, copy, ToolsColor.HexToColor_24bit(hexColor));
			}
		}
	}

	public static void TriggerArrows(bool isFlat, Country[][] pairs)
	{
		if (isNetGame)
		{
			// Pairs are encoded as index lists joined by ',' within a pair and '|' between pairs.
			// Example: [[A,B],[C,D]] with indices 3,7,5,9 becomes "3,7|5,9".
			string[] pairsEncoded = new string[pairs.Length];

			for (int i = 0; i < pairs.Length; i++)
			{
				List<string> items = new List<string>();
				for (int j = 0; j < pairs[i].Length; j++)
				{
					Country country = pairs[i][j];
					int idxCountry = Array.IndexOf(PackManager.map.countries, country);
					items.Add(idxCountry.ToString());
				}

				pairsEncoded[i] = string.Join(",", items.ToArray());
			}

			RPC_Others("RPC_TriggerArrows", isFlat, string.Join("|", pairsEncoded));
		}
	}

	[PunRPC]
	void RPC_TriggerArrows(bool isFlat, string pairsEncodedCompressed)
	{
		string pairsEncoded = pairsEncodedCompressed;

		if (isNetGame)
		{
			if (UIManager.current.state == UIManager.game.state)
			{
				// An empty string clears both the arrows and the shared active-country list.
				if (pairsEncoded == string.Empty)
				{
					UIManager.game.action.TriggerArrows(false, isFlat, new Country[0][]);
					Country.activeCountries = new Country[0];
				}
				else
				{
					string[] items = pairsEncoded.Split('|');
					List<Country> activeCountries = new List<Country>();
					Country[][] pairs = new Country[items.Length][];
                    
					for (int i = 0; i < pairs.Length; i++)
					{
						string[] idxCountries = items[i].Split(',');
						pairs[i] = new Country[idxCountries.Length];

						for (int j = 0; j < idxCountries.Length; j++)
						{
							int idxCountry = 0;
							// An entry that does not parse falls back to country 0, so the pair
							// keeps its length.
							if (int.TryParse(idxCountries[j], out idxCountry))
							{
								pairs[i][j] = PackManager.map.countries[idxCountry];
								if (activeCountries.Contains(pairs[i][j]) == false)
								{
									activeCountries.Add(pairs[i][j]);
								}
							}
							else
							{
								pairs[i][j] = PackManager.map.countries[0];
							}
						}
					}

					// Active countries are set at once, with duplicates removed, while drawing the
					// arrows is delayed.
					Country.activeCountries = activeCountries.ToArray();
                    
					// fixes visual issue if the SELECTION from other players arrives in advance of the animation
					DOVirtual.DelayedCall(0.15f, () =>
					{
						UIManager.game.action.TriggerArrows(false, isFlat, pairs);
					}, true);
				}
			}
		}
	}

	#endregion

	#region CHARACTER

	public static void PlayCharacterAnim(Player player, DAvatar.AvatarAnimationType type)
	{
		if (isNetGame)
		{
			// The animation type goes as its enum name and is parsed back on the receiver.
			RPC_Others("RPC_PlayCharacterAnim", player.idxPlayer, type.ToString());
		}
	}

	[PunRPC]
	void RPC_PlayCharacterAnim(int idxPlayer, string animType)
	{
		// This checks the game screen's own state, not the current screen, and the index is used
		// directly.
		if (UIManager.game.state != BaseScreen.eState.game)
		{
			return;
		}

		UIManager.game.PlayCharacter(GameManager.players[idxPlayer], (DAvatar.AvatarAnimationType)(int)Enum.Parse(typeof(DAvatar.AvatarAnimationType), animType));
	}

	#endregion

	#region LOBBY

	/// <summary>
	/// Lobby state syncs only while on the player or map settings screens; elsewhere nothing is
	/// sent or applied.
	/// </summary>
	public static void Lobby_Update()
	{
		if (UIManager.current.state != BaseScreen.eState.settingsPlayers && UIManager.current.state != BaseScreen.eState.settingsMap)
			return;

		RPC_Others("RPC_Lobby_Update", GameState.lobby);
	}

	[PunRPC]
	void RPC_Lobby_Update(string stateLobbyCompressed)
	{
		if (UIManager.current.state != BaseScreen.eState.settingsPlayers && UIManager.current.state != BaseScreen.eState.settingsMap)
			return;
        
		// The received lobby string replaces local lobby state, and the players list is redrawn.
		GameState.lobby = stateLobbyCompressed;
		UIManager.settingsPlayers.OnUpdatePlayers();
	}

	public static void Lobby_Kick(string photonName)
	{
		RPC_Others("RPC_Lobby_Kick", photonName);
	}

	[PunRPC]
	void RPC_Lobby_Kick(string photonName)
	{
		// Each device compares the name with its own Photon player name; only the kicked one shows
		// the popup with the host's name and leaves.
		if (NetworkManager.player.name == photonName)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameKicked, NetworkManager.host.customProperties["name"]);
			NetworkManager.Leave(false);
		}
	}
	#endregion

	#region RECONNECT
	public static void ReConnect(PhotonPlayer photonPlayer)
	{
		Debug.Log("[ReConnect] Reconnecting Player: " + GetPlayerName(photonPlayer.GetDeviceId()) + " | IsHost: " + NetworkManager.isHost + " | Host: " + GetPlayerName(NetworkManager.host.GetDeviceId()));
		PhotonUser.SetPhotonData();
		UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.popup_gameOnlinePersonLostReconnecting);

		// A host alone in the room has no one to relay to and restores the returning player
		// directly; otherwise the others are told through a buffered message.
		if (NetworkManager.isHost && NetworkManager.players.Length == 1)
		{
			ReconnectHost(photonPlayer);
		}
		else
		{
			RPC_Others(true, "RPC_ReConnect", photonPlayer.GetDeviceId());
		}
	}

	static void ReconnectHost(PhotonPlayer photonPlayer)
	{
		// Defaults to the first player if no device ID matches; the default is used only for the
		// cast popup and is not set up.
		Player targetPlayer = GameManager.players[0];

		foreach (Player player in GameManager.players)
		{
			if (player.deviceId == photonPlayer.GetDeviceId())
			{
				targetPlayer = player;
				targetPlayer.SetupNet(photonPlayer);
				targetPlayer.IsAutomated = false;
				break;
			}
		}

		if (UIManagerCast.isConnected)
		{
			UIManagerCast.game.SetPlayerPopupMessage(targetPlayer, Data.copy.ui_gameCastPopup_playerRejoined.copy);
		}

		// Buffered to All with the full state; only the device whose ID matches applies it. The
		// seed value is a random 0–98.
		RPC_All(true, "RPC_ReconnectPlayer", photonPlayer.GetDeviceId(), UnityEngine.Random.Range(0, 99), GameState.setup, GameState.players, GameState.selection);

		// A second later the pause state is sent again so the rejoined player matches: the paused
		// player if the pause tray is open, otherwise an unpause.
		DOVirtual.DelayedCall(1f, () =>
		{
			if (GameManager.game != null && UIManager.current.state == BaseScreen.eState.game)
			{
				if (UIManager.game.pause.isTrayOpen)
				{
					SetPause(UIManager.game.pause.pausedPlayer.idxPlayer, true);
				}
				else
				{
					SetPause(GameManager.game.devicePlayer.idxPlayer, false);
				}
			}
		}, true);
	}

	static string GetPlayerName(string deviceId)
	{
		string name = string.Empty;

		foreach (Player player in GameManager.players)
		{
			if (player.deviceId == deviceId)
			{
				name = player.name;
				break;
			}
		}

		return name;
	}
    
	[PunRPC]
	void RPC_ReConnect(string deviceId)
	{
		if (GameManager.game != null && (UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd))
		{
			// Falls back to the first Photon player if no device ID matches; the last match wins.
			PhotonPlayer photonPlayer = NetworkManager.players[0];
			foreach (PhotonPlayer photonItem in NetworkManager.players)
			{
                
				if (photonItem.GetDeviceId() == deviceId)
				{
					photonPlayer = photonItem;
				}
			}

			Player targetPlayer = GameManager.players[0];

			foreach (Player player in GameManager.players)
			{
				if (player.deviceId == deviceId)
				{
					targetPlayer = player;
					targetPlayer.SetupNet(photonPlayer);
					break;
				}
			}

			if (UIManagerCast.isConnected)
			{
				UIManagerCast.game.SetPlayerPopupMessage(targetPlayer, Data.copy.ui_gameCastPopup_playerRejoined.copy);
			}

			// Every device links the returning player to its Photon player, but only the host
			// sends the state and re-syncs pause, just as ReconnectHost does.
			if (NetworkManager.isHost)
			{
				RPC_Others(true, "RPC_ReconnectPlayer", deviceId, UnityEngine.Random.Range(0, 99), GameState.setup, GameState.players, GameState.selection);

				if (targetPlayer != null)
				{
					targetPlayer.IsAutomated = false;
				}

				DOVirtual.DelayedCall(1f, () =>
				{
					if (GameManager.game != null && UIManager.current.state == BaseScreen.eState.game)
					{
						if (UIManager.game.pause.isTrayOpen)
						{
							SetPause(UIManager.game.pause.pausedPlayer.idxPlayer, true);
						}
						else
						{
							SetPause(GameManager.game.devicePlayer.idxPlayer, false);
						}
					}
				}, true);
			}
		}
	}

	[PunRPC]
	void RPC_ReconnectPlayer(string deviceId, int seed, string stateSetup, string statePlayers, string stateSelection)
	{
		// Only the device that is rejoining applies the snapshot; all others ignore it.
		if (isNetGame && PhotonPlayerExtentions.GetDeviceId(NetworkManager.player) == deviceId)
		{
			GameState.setup = stateSetup;
			GameState.players = statePlayers;
			GameState.selection = stateSelection;
			GameState.players = statePlayers;

			// After the state strings, the device resets session, spinner, pause, tray and input,
			// shows the game screen, refreshes, requests current activity times from the host, and
			// checks for game over.
			GameManager.session.ReConnected();
			UIManager.overlay.spinner.Close();

			GameManager.isPaused = false;
			UIManager.game.OpenTray(BaseTray.eTray.gameStatus);
			UIManager.game.input.Clear();
			PackManager.map.isShowContinents = true;
			PackManager.map.isShowContinents = false;

			if (UIManager.current.state != BaseScreen.eState.game)
			{
				UIManager.Goto(BaseScreen.eState.game, true, true);
			}

			UIManager.game.OnUpdateState();
			GetActivityTimes();
			GameManager.CheckGameOver();
		}
	}
	#endregion

	#region UTIL
	public static void OnErrorCreateServerSessionJoin(int codeError)
	{
		Debug.Log("Error: OnErrorCreateServerSessionJoin " + codeError + ", " + UIManager.current.state);

		// Join errors are handled only on the lobby, automatch or games list screens. One code
		// also clears the stored last game, and two codes pick their own popups.
		if (UIManager.current.state == BaseScreen.eState.settingsPlayers || UIManager.current.state == BaseScreen.eState.multiplayerAutomatch || UIManager.current.state == BaseScreen.eState.multiplayerGames)
		{
			if (codeError == 668)
			{
				Settings.ClearLastOnlineGame();
			}

			if (codeError == 670)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_698_670_oneAccountTwoDevicesOnline, codeError);
			}
			else if (codeError == 665)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorCanceledHost);
			}
			else
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorJoin, codeError);
			}

			// The device disconnects, then goes back after a half-second delay.
			NetworkManager.Disconnect();

			DOVirtual.DelayedCall(0.5f, () =>
			{
				UIManager.Back();
			}, true);

		}
	}

	public static void OnErrorCreateServerSessionCreate(int codeError)
	{
		// Create errors act only on the lobby or automatch screens; the screen goes back first,
		// then one code gets its own popup.
		if (UIManager.current.state == BaseScreen.eState.settingsPlayers || UIManager.current.state == BaseScreen.eState.multiplayerAutomatch)
		{
			UIManager.Back();

			if (codeError == 698)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_698_670_oneAccountTwoDevicesOnline, codeError);
			}
			else
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorCreate, codeError);
			}
		}
	}
	#endregion

	#endregion

	#region PUN METHODS

	public override void OnDisconnectedFromPhoton()
	{
		if (UIManager.current.state == BaseScreen.eState.settingsMap)
		{
			UIManager.settingsMap.ValidateSideButtonVisiblility();
		}
	}

	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		// Only the device that became master acts. It takes over the server session, then, if the
		// game is running, restarts a waiting AI turn, since the host drives AI players.
		if (NetworkManager.player == newMasterClient)
		{
			GameManager.session.ChangeHost();

			// During automatch the new host only takes over the session and does nothing else.
			if (UIManager.current.state == BaseScreen.eState.multiplayerAutomatch)
			{
				// do not act as host during automatch finding
			}
			else if (UIManager.current.state == BaseScreen.eState.game)
			{

				if (GameManager.game.player.isAi)
				{
					GameManager.game.player.ai.NextAction();
				}

				Debug.Log("New Host A.) : We are the new Host, is currentHost newHost? " + (NetworkManager.host == newMasterClient));
				// The game UI is refreshed half a second later.
				DOVirtual.DelayedCall(0.5f, UIManager.game.OnUpdateState, true);
			}
		}
	}

	public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
		// Only the share-key property is watched, and only on the lobby screen.
		if (UIManager.current.state == BaseScreen.eState.settingsPlayers && propertiesThatChanged.ContainsKey("shareKey"))
		{
			UIManager.settingsPlayers.UpdateShareKey((string)propertiesThatChanged["shareKey"]);
		}
	}


	public override void OnConnectedToPhoton()
	{
		UIManager.multiplayerGames.OnRoomsChanged();
		PhotonUser.SetPhotonData();
	}

	public override void OnReceivedRoomListUpdate()
	{
		UIManager.multiplayerGames.OnRoomsChanged();
	}

	public override void OnJoinedLobby()
	{
		if (UIManager.current.state == BaseScreen.eState.settingsMap)
		{
			UIManager.overlay.spinner.Close();
			UIManager.settingsMap.ValidateSideButtonVisiblility();
		}

		UIManager.multiplayerGames.OnRoomsChanged();
		UIManager.multiplayerGames.OnJoinedLobby();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if (UIManager.current.state != BaseScreen.eState.game)
		{
			UIManager.settingsPlayers.OnUpdatePlayers();
			UIManager.multiplayerAutomatch.OnPlayersChanged();
		}
	}

	public override void OnCreatedRoom()
	{
		base.OnCreatedRoom();

		NetworkManager.SetMapSettings();
	}
    
	public override void OnJoinedRoom()
	{
		NetworkManager.GetMapSettings();
		Debug.Log("[NetworkRisk.OnJoinedRoom] Room Name: " + NetworkManager.room.name + " | Players: " + NetworkManager.players.Length + " | UI State: " + UIManager.current.state + " | Setup Type: " + Config.setupGameType);

		// Arriving on the games list from home is a rejoin of the last game. Alone in the room
		// means everyone else has left, so the stored game is cleared and the room is left.
		if (UIManager.current.state == BaseScreen.eState.multiplayerGames && UIManager.previous != null && (UIManager.previous.state == BaseScreen.eState.home))
		{
			if (NetworkManager.players.Length == 1 && NetworkManager.players[0].isLocal)
			{
				Settings.ClearLastOnlineGame();
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameAlreadyClosed);
				UIManager.current.AutoConnect_Clear();
				NetworkManager.Leave(false);
				return;
			}
			else
			{
				UIManager.multiplayerGames.Reconnect_Succeeded();
			}

		}
		else if (UIManager.current.state == BaseScreen.eState.multiplayerGames && UIManager.previous != null && (UIManager.previous.state == BaseScreen.eState.settingsPlayers))
		{
			UIManager.multiplayerGames.OnRoomsChanged();
			return;
		}
		else if (UIManager.current.state == BaseScreen.eState.game)
		{
			UIManager.game.Reconnect_Succeeded();
		}

		if (UIManager.current.state != BaseScreen.eState.game)
		{
			UIManager.settingsPlayers.OnUpdatePlayers();
			UIManager.multiplayerAutomatch.OnPlayersChanged();
		}

		if (UIManager.current.state == BaseScreen.eState.multiplayerAutomatch)
		{
			UIManager.multiplayerAutomatch.OnJoinSucceeded();
		}

		// The room name is saved so the game can be rejoined later.
		Settings.lastOnlineGameId = NetworkManager.room.name;

		if (UIManager.current.state == BaseScreen.eState.settingsPlayers)
		{
			// A lobby host registers a server session of the type matching its setup; join setups
			// create nothing here.
			if (Config.setupGameType == Config.eGameSetupType.friendsHost)
			{
				GameManager.session.Create(GameManager.eGameType.friends, NetworkManager.room.name, OnErrorCreateServerSessionCreate, null);
			}
			else if (Config.setupGameType == Config.eGameSetupType.onlineHost)
			{
				GameManager.session.Create(GameManager.eGameType.multiplayer, NetworkManager.room.name, OnErrorCreateServerSessionCreate, null);
			}
		}
    }

	public override void OnPhotonPlayerDisconnected(PhotonPlayer lostPlayer)
	{
		if (UIManager.current.state != BaseScreen.eState.game)
		{
			// The room's device ID is compared with the lost player's; a match means the lobby
			// host left, so this player leaves and returns to the games list.
			if (UIManager.current.state == BaseScreen.eState.settingsPlayers && NetworkManager.isConnected && NetworkManager.room.GetDeviceId() == lostPlayer.GetDeviceId())
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameLobbyHostMissing, NetworkManager.room.GetUsername());
				NetworkManager.Leave(false);
				UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);
			}
			else
			{
				UIManager.settingsPlayers.OnUpdatePlayers();
				UIManager.multiplayerAutomatch.OnPlayersChanged();
			}
		}
		else if (UIManager.current.state == BaseScreen.eState.game)
		{
			UIManager.game.OnPhotonPlayerLost(lostPlayer);
		}
	}

	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		if (UIManager.current.state != BaseScreen.eState.game)
		{
			UIManager.settingsPlayers.OnUpdatePlayers();
		}
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		// Photon passes the error code and message as the first two array entries.
		int errorCode = int.Parse(codeAndMsg[0].ToString());
		string errorMessage = codeAndMsg[1].ToString();

		Debug.Log("OnPhotonRandomJoinFailed: " + errorMessage + " @" + errorCode);

		UIManager.multiplayerAutomatch.OnJoinFailed();
    }

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		int errorCode = int.Parse(codeAndMsg[0].ToString());
		string errorMessage = codeAndMsg[1].ToString();

		Debug.Log("[OnPhotonJoinRoomFailed] Failed to Join a Game | Error Code: " + errorCode + " | Error Message: " + errorMessage + " | State: " + UIManager.current.state);

		// Popups and navigation depend on the code and the current screen.
		if (errorCode == 32765)
		{
			if (UIManager.current.state == BaseScreen.eState.settingsPlayers || UIManager.current.state == BaseScreen.eState.settingsMap)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameFull_Photon);
			}

			if (UIManager.current.state == BaseScreen.eState.settingsPlayers)
			{
				NetworkManager.Leave(false);
				UIManager.Back();
			}
		}
		else if (errorCode == -3)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameAlreadyClosed);
		}
		else if (errorCode == 32764 || errorCode == 32758)
		{
			if (UIManager.current.state == BaseScreen.eState.multiplayerGames)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_gameNotAvailable);
			}
			else if (UIManager.current.state == BaseScreen.eState.settingsPlayers)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_gameNotAvailable);
				NetworkManager.Leave(true);
				UIManager.Back();
			}
            else if (UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd)
            {
                // In a game or on the end screen the device leaves and goes home only if a stored
                // last game exists.
                if (Settings.IsLastOnlineGameValid)
                {
                    Settings.ClearLastOnlineGame();
                    UIManager.overlay.popup.Close();
                    UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameAlreadyClosed);
                    NetworkManager.Leave(true);
                    UIManager.Goto(BaseScreen.eState.home, false, true);
                }
            }
        }
        else
		{
            if (UIManager.current.state == BaseScreen.eState.multiplayerGames)
			{
                UIManager.multiplayerGames.AutoConnect_Clear();
            }
            else if (UIManager.current.state == BaseScreen.eState.settingsPlayers)
            {
				NetworkManager.Leave(false);
				UIManager.Back();
            }

			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameJoinInviteGameNotExisting);
		}

        // Whatever the error, the stored last game and pending auto-connect are cleared so the
        // failed join is not retried automatically.
        Settings.ClearLastOnlineGame();
        UIManager.current.AutoConnect_Clear();
    }


	public override void OnLeftRoom()
	{
		if (UIManager.current.state == BaseScreen.eState.settingsPlayers)
		{
			// On leaving from the lobby, friends mode is set from the setup type before returning
			// to the games list.
			MultiplayerGamesScreen.isFriendsMode = Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin;
			UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);

			// If the device is offline and was hosting, the popup reports that the game closed
			// because the host lost internet.
			if (!NetworkManager.isOnline && (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.onlineHost))
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameClosedHostHasNoInternet);
			}
		}
	}

    #endregion

    #region PUN RECONNECTION

    public override void OnConnectionFail(DisconnectCause cause)
    {
 
        Debug.Log("#RE-CNT 00: OnConnectionFail()! " + cause);
      


        // A disconnect event is logged with game type, map, user and premium flag; the game's
        // reconnection flow then starts.
        Data.tracking.t_Game_disconnect.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap,
            new Dimension[] { Dimension.Set(DimensionIndexes.USERID, DTracking.UserID), Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium) });

        UIManager.game.reconnection.Start();
    }

    #endregion
}
