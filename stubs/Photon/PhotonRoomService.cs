// Stand-in for Photon's cloud servers (master and game server as one): the room service that clients
// connect to. It keeps, for each application (app id and game version), the lobby and its list of visible
// rooms, the rooms with their properties and players, the join rules, the master client and its switch,
// the routing of RPCs and property changes, the buffered RPCs, leaving and disconnecting. Engine-free and
// thread-safe: the in-process transport hosts one, and a relay server process can host another.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// Tracks each connection by id (its app, lobby flag, room, actor id, name and properties) and each
/// room in creation order, and every public method does its work under one lock. Receive first
/// drops rooms that have stayed empty for their emptyRoomTtl, then runs the operation. A join
/// either fails with a JoinFailed message or ends in AddPlayer, and RemovePlayer undoes it. Between
/// them, these two keep actor ids, the master client, buffered RPCs and the lobby room lists in
/// step. Every answer is handed to the connection's send delegate while the lock is held, so each
/// connection receives messages in the order the service made them.
/// </summary>
internal sealed class PhotonRoomService
{
	// Photon's error codes for the join operations.
	internal const short ErrorOperationNotAllowed = -3;
	internal const short ErrorGameDoesNotExist = 32758;
	internal const short ErrorNoRandomMatchFound = 32760;
	internal const short ErrorGameClosed = 32764;
	internal const short ErrorGameFull = 32765;
	internal const short ErrorGameIdAlreadyExists = 32766;

	sealed class Connection
	{
		public string app;
		public Action<PhotonMessage> send;
		public bool inLobby;
		public ServiceRoom room;
		public int actorId;
		public string name;
		public Hashtable properties;
	}

	sealed class ServiceRoom
	{
		public string app;
		public string name;
		public bool open;
		public bool visible;
		public int maxPlayers;
		public Hashtable properties;
		public string[] lobbyKeys;
		public int playerTtl;
		public int emptyRoomTtl;
		public int emptySince;
		public int lastActorId;
		public int masterId;
		public readonly List<Connection> players = new List<Connection>();
		// The buffered RPC events with the actor that sent each; a new player gets them after joining.
		public readonly List<KeyValuePair<int, PhotonMessage>> buffered = new List<KeyValuePair<int, PhotonMessage>>();
	}

	readonly object sync = new object();
	readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
	// In creation order: random matching fills the oldest room first.
	readonly List<ServiceRoom> rooms = new List<ServiceRoom>();
	int lastConnectionId;

	public int ServerTimestamp
	{
		get { return Environment.TickCount; }
	}

	/// <summary>Opens a connection for a client of app; send gets the messages for it. Returns the connection's id.</summary>
	public int Connect(string app, Action<PhotonMessage> send)
	{
		lock (sync)
		{
			RemoveExpiredRooms();
			Connection connection = new Connection();
			connection.app = app;
			connection.send = send;
			int id = ++lastConnectionId;
			connections.Add(id, connection);
			send(new PhotonMessage(PhotonMessageCode.Connected));
			return id;
		}
	}

	/// <summary>Closes a connection: its player leaves its room.</summary>
	public void Disconnect(int id)
	{
		lock (sync)
		{
			Connection connection;
			if (!connections.TryGetValue(id, out connection)) return;
			connections.Remove(id);
			if (connection.room != null) RemovePlayer(connection);
		}
	}

	/// <summary>Carries out one operation of a connection (see PhotonMessageCode for the arguments).</summary>
	public void Receive(int id, PhotonMessage operation)
	{
		lock (sync)
		{
			Connection connection;
			if (!connections.TryGetValue(id, out connection)) return;
			RemoveExpiredRooms();
			object[] args = operation.args;
			switch (operation.code)
			{
				case PhotonMessageCode.JoinLobby:
					connection.inLobby = true;
					connection.send(new PhotonMessage(PhotonMessageCode.JoinedLobby));
					connection.send(RoomList(connection.app));
					break;
				case PhotonMessageCode.CreateRoom:
					CreateRoom(connection, args);
					break;
				case PhotonMessageCode.JoinRoom:
					JoinRoom(connection, args);
					break;
				case PhotonMessageCode.JoinRandomRoom:
					JoinRandomRoom(connection, args);
					break;
				case PhotonMessageCode.LeaveRoom:
					if (connection.room != null) RemovePlayer(connection);
					connection.send(new PhotonMessage(PhotonMessageCode.LeftRoom));
					break;
				case PhotonMessageCode.SetRoomProperties:
					SetRoomProperties(connection, (Hashtable)args[0], (Hashtable)args[1]);
					break;
				case PhotonMessageCode.SetRoomState:
					SetRoomState(connection, args[0], args[1], args[2]);
					break;
				case PhotonMessageCode.SetPlayerProperties:
					SetPlayerProperties(connection, (int)args[0], (string)args[1], (Hashtable)args[2], (Hashtable)args[3]);
					break;
				case PhotonMessageCode.SetMasterClient:
					SetMasterClient(connection, (int)args[0], (int)args[1]);
					break;
				case PhotonMessageCode.Rpc:
					Rpc(connection, (bool)args[0], (bool)args[1], (int)args[2], (string)args[3], (object[])args[4]);
					break;
			}
		}
	}

	void CreateRoom(Connection connection, object[] args)
	{
		if (connection.room != null)
		{
			JoinFailed(connection, PhotonMessageCode.CreateRoom, ErrorOperationNotAllowed, "Operation not allowed in current state");
			return;
		}
		string name = (string)args[0];
		if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
		if (FindRoom(connection.app, name) != null)
		{
			JoinFailed(connection, PhotonMessageCode.CreateRoom, ErrorGameIdAlreadyExists, "A game with the specified id already exists");
			return;
		}
		ServiceRoom room = new ServiceRoom();
		room.app = connection.app;
		room.name = name;
		room.open = (bool)args[1];
		room.visible = (bool)args[2];
		room.maxPlayers = (int)args[3];
		room.properties = new Hashtable();
		room.properties.MergeProperties((Hashtable)args[4]);
		room.lobbyKeys = (string[])args[5];
		room.playerTtl = (int)args[6];
		room.emptyRoomTtl = (int)args[7];
		rooms.Add(room);
		AddPlayer(room, connection, true, (string)args[8], (Hashtable)args[9]);
	}

	void JoinRoom(Connection connection, object[] args)
	{
		ServiceRoom room = FindRoom(connection.app, (string)args[0]);
		if (connection.room != null) JoinFailed(connection, PhotonMessageCode.JoinRoom, ErrorOperationNotAllowed, "Operation not allowed in current state");
		else if (room == null) JoinFailed(connection, PhotonMessageCode.JoinRoom, ErrorGameDoesNotExist, "Game does not exist");
		else if (!room.open) JoinFailed(connection, PhotonMessageCode.JoinRoom, ErrorGameClosed, "Game closed");
		else if (IsFull(room)) JoinFailed(connection, PhotonMessageCode.JoinRoom, ErrorGameFull, "Game full");
		else AddPlayer(room, connection, false, (string)args[1], (Hashtable)args[2]);
	}

	void JoinRandomRoom(Connection connection, object[] args)
	{
		if (connection.room != null)
		{
			JoinFailed(connection, PhotonMessageCode.JoinRandomRoom, ErrorOperationNotAllowed, "Operation not allowed in current state");
			return;
		}
		Hashtable expected = (Hashtable)args[0];
		int expectedMaxPlayers = (int)args[1];
		foreach (ServiceRoom room in rooms)
		{
			if (room.app != connection.app || !room.open || !room.visible || IsFull(room)) continue;
			if (expectedMaxPlayers > 0 && room.maxPlayers != expectedMaxPlayers) continue;
			if (!MatchesLobbyProperties(room, expected)) continue;
			AddPlayer(room, connection, false, (string)args[2], (Hashtable)args[3]);
			return;
		}
		JoinFailed(connection, PhotonMessageCode.JoinRandomRoom, ErrorNoRandomMatchFound, "No match found");
	}

	void SetRoomProperties(Connection connection, Hashtable changes, Hashtable expected)
	{
		ServiceRoom room = connection.room;
		if (room == null || !Matches(room.properties, expected)) return;
		room.properties.MergeProperties(changes);
		Broadcast(room, expected == null ? connection : null, new PhotonMessage(PhotonMessageCode.RoomPropertiesChanged, changes));
		foreach (string key in room.lobbyKeys)
		{
			if (changes.ContainsKey(key))
			{
				UpdateLobby(room);
				break;
			}
		}
	}

	void SetRoomState(Connection connection, object open, object visible, object maxPlayers)
	{
		ServiceRoom room = connection.room;
		if (room == null) return;
		bool wasVisible = room.visible;
		if (open != null) room.open = (bool)open;
		if (visible != null) room.visible = (bool)visible;
		if (maxPlayers != null) room.maxPlayers = (int)maxPlayers;
		Broadcast(room, connection, new PhotonMessage(PhotonMessageCode.RoomStateChanged, open, visible, maxPlayers));
		if (wasVisible || room.visible) UpdateLobby(room);
	}

	void SetPlayerProperties(Connection connection, int actorId, string name, Hashtable changes, Hashtable expected)
	{
		ServiceRoom room = connection.room;
		Connection target = room == null ? null : FindPlayer(room, actorId);
		if (target == null || !Matches(target.properties, expected)) return;
		if (name != null) target.name = name;
		target.properties.MergeProperties(changes);
		Broadcast(room, expected == null ? connection : null, new PhotonMessage(PhotonMessageCode.PlayerPropertiesChanged, actorId, name, changes));
	}

	void SetMasterClient(Connection connection, int newMasterId, int expectedMasterId)
	{
		ServiceRoom room = connection.room;
		if (room == null || room.masterId != expectedMasterId || FindPlayer(room, newMasterId) == null) return;
		room.masterId = newMasterId;
		Broadcast(room, null, new PhotonMessage(PhotonMessageCode.MasterClientSwitched, newMasterId));
	}

	void Rpc(Connection connection, bool toMasterClient, bool buffered, int viewId, string method, object[] parameters)
	{
		ServiceRoom room = connection.room;
		if (room == null) return;
		PhotonMessage message = new PhotonMessage(PhotonMessageCode.RpcReceived, connection.actorId, viewId, method, parameters);
		if (toMasterClient)
		{
			Connection master = FindPlayer(room, room.masterId);
			if (master != null) master.send(message);
		}
		else
		{
			Broadcast(room, connection, message);
		}
		if (buffered) room.buffered.Add(new KeyValuePair<int, PhotonMessage>(connection.actorId, message));
	}

	void AddPlayer(ServiceRoom room, Connection connection, bool created, string name, Hashtable properties)
	{
		connection.inLobby = false;
		connection.room = room;
		connection.actorId = ++room.lastActorId;
		connection.name = name;
		connection.properties = new Hashtable();
		connection.properties.MergeProperties(properties);
		// A player who joins an empty room, or creates one, is its master client.
		if (room.players.Count == 0) room.masterId = connection.actorId;
		room.players.Add(connection);

		object[] players = new object[room.players.Count];
		for (int i = 0; i < players.Length; i++) players[i] = PlayerEntry(room.players[i]);
		connection.send(new PhotonMessage(PhotonMessageCode.JoinedRoom, created, room.name, room.open, room.visible, room.maxPlayers,
			room.properties, connection.actorId, room.masterId, players));
		Broadcast(room, connection, new PhotonMessage(PhotonMessageCode.PlayerJoined, (object)PlayerEntry(connection)));
		foreach (KeyValuePair<int, PhotonMessage> entry in room.buffered) connection.send(entry.Value);
		if (room.visible) UpdateLobby(room);
	}

	void RemovePlayer(Connection connection)
	{
		ServiceRoom room = connection.room;
		int actorId = connection.actorId;
		connection.room = null;
		connection.actorId = 0;
		room.players.Remove(connection);
		// As Photon does by default, the RPCs a player buffered leave with the player.
		room.buffered.RemoveAll(delegate(KeyValuePair<int, PhotonMessage> entry) { return entry.Key == actorId; });

		int newMasterId = 0;
		if (room.masterId == actorId && room.players.Count > 0)
		{
			newMasterId = room.players[0].actorId;
			foreach (Connection player in room.players) newMasterId = Math.Min(newMasterId, player.actorId);
			room.masterId = newMasterId;
		}
		Broadcast(room, null, new PhotonMessage(PhotonMessageCode.PlayerLeft, actorId, newMasterId));

		// Players leave at once (the room's playerTtl is 0 in every room the game makes); an empty room
		// stays for its emptyRoomTtl, so that it can be joined again by name.
		if (room.players.Count == 0)
		{
			room.masterId = 0;
			room.emptySince = ServerTimestamp;
			if (room.emptyRoomTtl <= 0) rooms.Remove(room);
		}
		if (room.visible) UpdateLobby(room);
	}

	void RemoveExpiredRooms()
	{
		int now = ServerTimestamp;
		for (int i = rooms.Count - 1; i >= 0; i--)
		{
			ServiceRoom room = rooms[i];
			if (room.players.Count > 0 || unchecked(now - room.emptySince) < room.emptyRoomTtl) continue;
			rooms.RemoveAt(i);
			if (room.visible) UpdateLobby(room);
		}
	}

	void JoinFailed(Connection connection, PhotonMessageCode operation, short errorCode, string message)
	{
		connection.send(new PhotonMessage(PhotonMessageCode.JoinFailed, (int)operation, errorCode, message));
	}

	/// <summary>Sends the room list of the room's app to every connection in that lobby.</summary>
	void UpdateLobby(ServiceRoom room)
	{
		PhotonMessage list = null;
		foreach (Connection connection in connections.Values)
		{
			if (!connection.inLobby || connection.app != room.app) continue;
			if (list == null) list = RoomList(room.app);
			connection.send(list);
		}
	}

	PhotonMessage RoomList(string app)
	{
		List<object> list = new List<object>();
		foreach (ServiceRoom room in rooms)
		{
			if (room.app != app || !room.visible) continue;
			Hashtable lobbyProperties = new Hashtable();
			foreach (string key in room.lobbyKeys)
			{
				if (room.properties.ContainsKey(key)) lobbyProperties[key] = room.properties[key];
			}
			list.Add(new object[] { room.name, room.open, room.visible, room.players.Count, room.maxPlayers, lobbyProperties });
		}
		return new PhotonMessage(PhotonMessageCode.RoomList, (object)list.ToArray());
	}

	static object[] PlayerEntry(Connection player)
	{
		return new object[] { player.actorId, player.name, player.properties };
	}

	static void Broadcast(ServiceRoom room, Connection except, PhotonMessage message)
	{
		foreach (Connection player in room.players)
		{
			if (player != except) player.send(message);
		}
	}

	ServiceRoom FindRoom(string app, string name)
	{
		foreach (ServiceRoom room in rooms)
		{
			if (room.app == app && room.name == name) return room;
		}
		return null;
	}

	static Connection FindPlayer(ServiceRoom room, int actorId)
	{
		foreach (Connection player in room.players)
		{
			if (player.actorId == actorId) return player;
		}
		return null;
	}

	static bool IsFull(ServiceRoom room)
	{
		return room.maxPlayers > 0 && room.players.Count >= room.maxPlayers;
	}

	/// <summary>Random matching sees only the properties that the room lists in the lobby.</summary>
	static bool MatchesLobbyProperties(ServiceRoom room, Hashtable expected)
	{
		if (expected == null) return true;
		foreach (KeyValuePair<object, object> entry in expected)
		{
			if (Array.IndexOf(room.lobbyKeys, entry.Key as string) < 0 || !object.Equals(room.properties[entry.Key], entry.Value)) return false;
		}
		return true;
	}

	static bool Matches(Hashtable properties, Hashtable expected)
	{
		if (expected == null) return true;
		foreach (KeyValuePair<object, object> entry in expected)
		{
			if (!object.Equals(properties[entry.Key], entry.Value)) return false;
		}
		return true;
	}
}
