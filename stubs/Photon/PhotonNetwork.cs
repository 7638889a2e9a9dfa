// Stand-in for PUN classic's PhotonNetwork: the static client API. ConnectUsingSettings connects to the room
// service (the one in this process unless a relay is set); the callbacks come on the player loop, from the
// Update of a hidden PhotonHandler. The tuning properties are kept as plain state.
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	internal static readonly NetworkingPeer networkingPeer;

	static PhotonNetwork()
	{
		networkingPeer = new NetworkingPeer();
		GameObject handler = new GameObject("PhotonMono");
		handler.AddComponent<PhotonHandler>();
		handler.hideFlags = HideFlags.HideInHierarchy;
		Object.DontDestroyOnLoad(handler);
	}

	static bool autoJoinLobbyField = true;

	/// <summary>Join the lobby on each arrival at the master server (else OnConnectedToMaster is called).</summary>
	public static bool autoJoinLobby
	{
		get { return autoJoinLobbyField; }
		set { autoJoinLobbyField = value; }
	}

	public static bool offlineMode { get; set; }

	public static bool CrcCheckEnabled { get; set; }

	public static int QuickResends { get; set; }

	public static int MaxResendsBeforeDisconnect { get; set; }

	public static void SwitchToProtocol(ConnectionProtocol cp)
	{
		networkingPeer.TransportProtocol = cp;
	}

	public static bool connected
	{
		get { return networkingPeer.IsConnectedAndReady; }
	}

	public static ConnectionState connectionState
	{
		get { return networkingPeer.ConnectionState; }
	}

	public static ClientState connectionStateDetailed
	{
		get { return networkingPeer.State; }
	}

	public static bool insideLobby
	{
		get { return networkingPeer.State == ClientState.JoinedLobby; }
	}

	public static bool isMasterClient
	{
		get { return networkingPeer.LocalPlayer.isMasterClient; }
	}

	public static PhotonPlayer player
	{
		get { return networkingPeer.LocalPlayer; }
	}

	/// <summary>The players in the room, this one included, by ID; outside a room, the local player alone.</summary>
	public static PhotonPlayer[] playerList
	{
		get { return networkingPeer.PlayerList; }
	}

	public static Room room
	{
		get { return networkingPeer.CurrentRoom; }
	}

	/// <summary>The room service's time in milliseconds.</summary>
	public static int ServerTimestamp
	{
		get { return networkingPeer.ServerTimeInMilliSeconds; }
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		return networkingPeer.Connect(gameVersion);
	}

	public static void Disconnect()
	{
		networkingPeer.Disconnect();
	}

	/// <summary>A null roomName lets the room service name the room. The lobby is the one default lobby.</summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return networkingPeer.OpCreateRoom(roomName, roomOptions);
	}

	/// <summary>True when the request is sent; a room that is missing, closed or full fails in OnPhotonJoinRoomFailed.</summary>
	public static bool JoinRoom(string roomName)
	{
		return networkingPeer.OpJoinRoom(roomName);
	}

	/// <summary>
	/// Joins the oldest open, visible, not full room whose lobby properties hold the expected values and
	/// whose maxPlayers is expectedMaxPlayers (unless 0); OnPhotonRandomJoinFailed when there is none.
	/// The game passes the default lobby and no SQL filter or expected users.
	/// </summary>
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
	{
		return networkingPeer.OpJoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);
	}

	public static bool LeaveRoom()
	{
		return networkingPeer.OpLeaveRoom();
	}

	/// <summary>The lobby's list of visible rooms, with their lobby properties.</summary>
	public static RoomInfo[] GetRoomList()
	{
		return networkingPeer.RoomList;
	}

	/// <summary>Asks the room service to make that player the master client; every player gets OnMasterClientSwitched.</summary>
	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		return networkingPeer.OpSetMasterClient(masterClientPlayer);
	}
}

/// <summary>The hidden behaviour that runs the client peer on the player loop.</summary>
internal class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.networkingPeer.DispatchIncomingCommands();
		PhotonNetwork.networkingPeer.SendOutgoingCommands();
	}
}
