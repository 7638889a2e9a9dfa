// Stand-in for the wire protocol between Photon's client and its servers: the operations a client
// sends and the events the room service answers with, and the transport that carries them. Engine-free,
// so that a relay server process can host PhotonRoomService and carry the same messages.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// Operations (client to service) and events (service to client), with the layout of their arguments.
/// A player entry is object[] { int actorId, string name, Hashtable properties }; a room entry of the
/// lobby list is object[] { string name, bool open, bool visible, int playerCount, int maxPlayers,
/// Hashtable lobbyProperties }.
/// </summary>
internal enum PhotonMessageCode : byte
{
	/// <summary>()</summary>
	JoinLobby,
	/// <summary>(string name or null, bool open, bool visible, int maxPlayers, Hashtable properties,
	/// string[] lobbyKeys, int playerTtl, int emptyRoomTtl, string playerName, Hashtable playerProperties)</summary>
	CreateRoom,
	/// <summary>(string name, string playerName, Hashtable playerProperties)</summary>
	JoinRoom,
	/// <summary>(Hashtable expectedProperties or null, int expectedMaxPlayers, string playerName, Hashtable playerProperties)</summary>
	JoinRandomRoom,
	/// <summary>()</summary>
	LeaveRoom,
	/// <summary>(Hashtable changes, Hashtable expectedValues or null): applied only when the room holds the expected values</summary>
	SetRoomProperties,
	/// <summary>(object open, object visible, object maxPlayers): a bool, bool, int, or null for unchanged</summary>
	SetRoomState,
	/// <summary>(int actorId, string name or null, Hashtable changes or null, Hashtable expectedValues or null)</summary>
	SetPlayerProperties,
	/// <summary>(int newMasterId, int expectedMasterId)</summary>
	SetMasterClient,
	/// <summary>(bool toMasterClient, bool buffered, int viewId, string method, object[] parameters):
	/// to the master client, or else to every other player of the room</summary>
	Rpc,

	/// <summary>()</summary>
	Connected,
	/// <summary>(int cause): 0 when the client closed the connection, else a DisconnectCause</summary>
	Disconnected,
	/// <summary>()</summary>
	JoinedLobby,
	/// <summary>(object[] rooms): every visible room, sent on joining the lobby and on each change</summary>
	RoomList,
	/// <summary>(bool created, string name, bool open, bool visible, int maxPlayers, Hashtable properties,
	/// int localActorId, int masterId, object[] players)</summary>
	JoinedRoom,
	/// <summary>(int operation, short errorCode, string message)</summary>
	JoinFailed,
	/// <summary>(object[] player)</summary>
	PlayerJoined,
	/// <summary>(int actorId, int newMasterId): newMasterId is 0 when the master client stays</summary>
	PlayerLeft,
	/// <summary>(Hashtable changes): to the other players, and to the sender too when it set expected values</summary>
	RoomPropertiesChanged,
	/// <summary>(object open, object visible, object maxPlayers), as SetRoomState</summary>
	RoomStateChanged,
	/// <summary>(int actorId, string name or null, Hashtable changes or null), as RoomPropertiesChanged</summary>
	PlayerPropertiesChanged,
	/// <summary>(int newMasterId)</summary>
	MasterClientSwitched,
	/// <summary>(int senderId, int viewId, string method, object[] parameters)</summary>
	RpcReceived,
	/// <summary>()</summary>
	LeftRoom
}

internal sealed class PhotonMessage
{
	public readonly PhotonMessageCode code;
	public readonly object[] args;

	public PhotonMessage(PhotonMessageCode code, params object[] args)
	{
		this.code = code;
		this.args = args;
	}

	/// <summary>A copy that shares no table or array with this one, as if it went over the wire.</summary>
	public PhotonMessage Copy()
	{
		return new PhotonMessage(code, (object[])CopyValue(args));
	}

	static object CopyValue(object value)
	{
		Hashtable table = value as Hashtable;
		if (table != null)
		{
			Hashtable copy = new Hashtable();
			foreach (KeyValuePair<object, object> entry in table) copy[CopyValue(entry.Key)] = CopyValue(entry.Value);
			return copy;
		}
		if (value != null && value.GetType() == typeof(object[]))
		{
			object[] list = (object[])value;
			object[] copy = new object[list.Length];
			for (int i = 0; i < list.Length; i++) copy[i] = CopyValue(list[i]);
			return copy;
		}
		Array array = value as Array;
		if (array != null) return array.Clone();
		return value;
	}
}

/// <summary>
/// The connection of one client to a room service. Messages from the service may arrive on any thread;
/// the last one of a connection is always Disconnected.
/// </summary>
internal interface IPhotonTransport
{
	void Connect(string app, Action<PhotonMessage> receive);
	void Send(PhotonMessage operation);
	void Disconnect();
	int ServerTimestamp { get; }
}
