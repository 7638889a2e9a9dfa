// Stand-in for PUN classic's NetworkingPeer (with ClientState): the client side of PhotonNetwork. It keeps
// the connection state, the local player, the current room with its players and master client, the lobby's
// room list and the PhotonViews; it sends the operations through its transport (the room service in this
// process unless a relay is set), and turns the service's events into PUN's callbacks, sent by name to every
// live MonoBehaviour that has the method, and into calls of [PunRPC] methods.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ClientState
{
	PeerCreated,
	ConnectingToMasterserver,
	ConnectedToMaster,
	JoinedLobby,
	Joining,
	Joined,
	Leaving,
	Disconnecting,
	Disconnected
}

public class NetworkingPeer : PhotonPeer
{
	/// <summary>True until the first connection of a ConnectUsingSettings is made: it then gets OnConnectedToPhoton.</summary>
	public bool IsInitialConnect;

	internal string AppId = string.Empty;
	internal string AppVersion = string.Empty;
	internal ClientState State = ClientState.PeerCreated;
	internal readonly PhotonPlayer LocalPlayer = new PhotonPlayer(true, -1, string.Empty);
	internal Room CurrentRoom;
	internal int MasterClientId;
	internal RoomInfo[] RoomList = new RoomInfo[0];
	/// <summary>The players of the room by ID; outside a room, the local player alone (as PUN keeps it).</summary>
	internal PhotonPlayer[] PlayerList;

	readonly SortedDictionary<int, PhotonPlayer> actors = new SortedDictionary<int, PhotonPlayer>();
	readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	ClientState stateBeforeJoin;

	static readonly Dictionary<Type, MethodInfo[]> rpcMethods = new Dictionary<Type, MethodInfo[]>();
	static readonly Dictionary<Type, Dictionary<string, MethodInfo>> callbackMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

	public NetworkingPeer()
	{
		PlayerList = new PhotonPlayer[] { LocalPlayer };
	}

	public void SetApp(string appId, string gameVersion)
	{
		AppId = appId;
		AppVersion = gameVersion;
	}

	internal bool IsConnectedAndReady
	{
		get
		{
			if (IsInitialConnect) return false;
			return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby || State == ClientState.Joining
				|| State == ClientState.Joined || State == ClientState.Leaving;
		}
	}

	internal ConnectionState ConnectionState
	{
		get
		{
			switch (State)
			{
				case ClientState.PeerCreated:
				case ClientState.Disconnected:
					return global::ConnectionState.Disconnected;
				case ClientState.ConnectingToMasterserver:
					return global::ConnectionState.Connecting;
				case ClientState.Disconnecting:
					return global::ConnectionState.Disconnecting;
				default:
					return global::ConnectionState.Connected;
			}
		}
	}

	// Operations

	internal bool Connect(string gameVersion)
	{
		if (State != ClientState.PeerCreated && State != ClientState.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + State);
			return false;
		}
		AppVersion = gameVersion;
		IsInitialConnect = true;
		State = ClientState.ConnectingToMasterserver;
		IPhotonTransport transport = PhotonRelayTransport.FromSetting();
		if (transport == null) transport = new PhotonLocalTransport();
		OpenConnection(transport, AppId + "_" + AppVersion);
		return true;
	}

	internal void Disconnect()
	{
		if (!HasConnection) return;
		State = ClientState.Disconnecting;
		CloseConnection();
	}

	internal bool OpCreateRoom(string roomName, RoomOptions options)
	{
		if (!CanJoin("CreateRoom")) return false;
		if (options == null) options = new RoomOptions();
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.CreateRoom, roomName, options.IsOpen, options.IsVisible, (int)options.MaxPlayers,
			options.CustomRoomProperties ?? new Hashtable(), options.CustomRoomPropertiesForLobby ?? new string[0], options.PlayerTtl, options.EmptyRoomTtl,
			LocalPlayer.name, LocalPlayer.customProperties));
		return true;
	}

	internal bool OpJoinRoom(string roomName)
	{
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
			return false;
		}
		if (!CanJoin("JoinRoom")) return false;
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.JoinRoom, roomName, LocalPlayer.name, LocalPlayer.customProperties));
		return true;
	}

	internal bool OpJoinRandomRoom(Hashtable expectedProperties, int expectedMaxPlayers)
	{
		if (!CanJoin("JoinRandomRoom")) return false;
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.JoinRandomRoom, expectedProperties, expectedMaxPlayers, LocalPlayer.name, LocalPlayer.customProperties));
		return true;
	}

	bool CanJoin(string operation)
	{
		if (!IsConnectedAndReady || (State != ClientState.ConnectedToMaster && State != ClientState.JoinedLobby))
		{
			Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
			return false;
		}
		stateBeforeJoin = State;
		State = ClientState.Joining;
		return true;
	}

	internal bool OpLeaveRoom()
	{
		if (State != ClientState.Joined)
		{
			Debug.LogWarning("Not sending leave operation. State is not 'Joined': " + State);
			return false;
		}
		State = ClientState.Leaving;
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.LeaveRoom));
		return true;
	}

	internal void OpSetRoomProperties(Hashtable changes, Hashtable expectedValues)
	{
		if (State == ClientState.Joined) EnqueueOperation(new PhotonMessage(PhotonMessageCode.SetRoomProperties, changes, expectedValues));
	}

	internal void OpSetRoomState(object open, object visible, object maxPlayers)
	{
		if (State == ClientState.Joined) EnqueueOperation(new PhotonMessage(PhotonMessageCode.SetRoomState, open, visible, maxPlayers));
	}

	internal void OpSetPlayerProperties(int actorId, string name, Hashtable changes, Hashtable expectedValues)
	{
		if (State == ClientState.Joined && actors.ContainsKey(actorId))
		{
			EnqueueOperation(new PhotonMessage(PhotonMessageCode.SetPlayerProperties, actorId, name, changes, expectedValues));
		}
	}

	internal bool OpSetMasterClient(PhotonPlayer player)
	{
		if (State != ClientState.Joined || player == null || !actors.ContainsKey(player.ID)) return false;
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.SetMasterClient, player.ID, MasterClientId));
		return true;
	}

	/// <summary>All and AllBuffered run at once here too, and so does MasterClient on the master client.</summary>
	internal void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (CurrentRoom == null)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
			return;
		}
		if (parameters == null) parameters = new object[0];
		bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered;
		if (target == PhotonTargets.MasterClient)
		{
			if (LocalPlayer.isMasterClient) ExecuteRpc(view.viewID, methodName, parameters);
			else EnqueueOperation(new PhotonMessage(PhotonMessageCode.Rpc, true, false, view.viewID, methodName, parameters));
			return;
		}
		EnqueueOperation(new PhotonMessage(PhotonMessageCode.Rpc, false, buffered, view.viewID, methodName, parameters));
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) ExecuteRpc(view.viewID, methodName, parameters);
	}

	internal void RegisterView(PhotonView view)
	{
		PhotonView known;
		if (views.TryGetValue(view.viewID, out known) && known != null && known != view)
		{
			Debug.LogError("PhotonView ID duplicate found: " + view.viewID + ". New: " + view.name + " old: " + known.name);
		}
		views[view.viewID] = view;
	}

	// Events

	internal override void OnMessage(PhotonMessage message)
	{
		// Once the client closes the connection, only its end is still news.
		if (State == ClientState.Disconnecting && message.code != PhotonMessageCode.Disconnected) return;
		object[] args = message.args;
		switch (message.code)
		{
			case PhotonMessageCode.Connected:
				State = ClientState.ConnectedToMaster;
				if (IsInitialConnect)
				{
					IsInitialConnect = false;
					SendMonoMessage("OnConnectedToPhoton");
				}
				OnMasterServer();
				break;
			case PhotonMessageCode.JoinedLobby:
				State = ClientState.JoinedLobby;
				SendMonoMessage("OnJoinedLobby");
				break;
			case PhotonMessageCode.RoomList:
				ReadRoomList((object[])args[0]);
				if (State == ClientState.JoinedLobby) SendMonoMessage("OnReceivedRoomListUpdate");
				break;
			case PhotonMessageCode.JoinedRoom:
				ReadJoinedRoom(args);
				break;
			case PhotonMessageCode.JoinFailed:
				OnJoinFailed((PhotonMessageCode)(int)args[0], (short)args[1], (string)args[2]);
				break;
			case PhotonMessageCode.PlayerJoined:
				if (CurrentRoom != null) SendMonoMessage("OnPhotonPlayerConnected", AddPlayer((object[])args[0]));
				break;
			case PhotonMessageCode.PlayerLeft:
				OnPlayerLeft((int)args[0], (int)args[1]);
				break;
			case PhotonMessageCode.RoomPropertiesChanged:
				if (CurrentRoom != null)
				{
					Hashtable changes = (Hashtable)args[0];
					CurrentRoom.customProperties.MergeProperties(changes);
					SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changes);
				}
				break;
			case PhotonMessageCode.RoomStateChanged:
				if (CurrentRoom != null) CurrentRoom.SetState(args[0], args[1], args[2]);
				break;
			case PhotonMessageCode.PlayerPropertiesChanged:
				OnPlayerPropertiesChanged((int)args[0], (string)args[1], (Hashtable)args[2]);
				break;
			case PhotonMessageCode.MasterClientSwitched:
				if (CurrentRoom != null) SwitchMasterClient((int)args[0]);
				break;
			case PhotonMessageCode.RpcReceived:
				if (CurrentRoom != null) ExecuteRpc((int)args[1], (string)args[2], (object[])args[3]);
				break;
			case PhotonMessageCode.LeftRoom:
				LeftRoomCleanup();
				State = ClientState.ConnectedToMaster;
				OnMasterServer();
				break;
			case PhotonMessageCode.Disconnected:
				OnDisconnected((int)args[0]);
				break;
		}
	}

	void OnMasterServer()
	{
		if (PhotonNetwork.autoJoinLobby) EnqueueOperation(new PhotonMessage(PhotonMessageCode.JoinLobby));
		else SendMonoMessage("OnConnectedToMaster");
	}

	void ReadRoomList(object[] entries)
	{
		RoomInfo[] list = new RoomInfo[entries.Length];
		for (int i = 0; i < entries.Length; i++)
		{
			object[] entry = (object[])entries[i];
			list[i] = new RoomInfo((string)entry[0], (Hashtable)entry[5]);
			list[i].SetState(entry[1], entry[2], entry[4]);
			list[i].playerCountField = (int)entry[3];
		}
		RoomList = list;
	}

	void ReadJoinedRoom(object[] args)
	{
		Room room = new Room((string)args[1], (Hashtable)args[5]);
		room.SetState(args[2], args[3], args[4]);
		LocalPlayer.ID = (int)args[6];
		MasterClientId = (int)args[7];
		actors.Clear();
		foreach (object entry in (object[])args[8])
		{
			object[] player = (object[])entry;
			if ((int)player[0] == LocalPlayer.ID) actors.Add(LocalPlayer.ID, LocalPlayer);
			else AddPlayer(player);
		}
		CurrentRoom = room;
		UpdatePlayerList();
		State = ClientState.Joined;
		if ((bool)args[0]) SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
	}

	void OnJoinFailed(PhotonMessageCode operation, short errorCode, string errorMessage)
	{
		if (State == ClientState.Joining) State = stateBeforeJoin;
		Debug.LogWarning(operation + " failed (" + errorCode + "): " + errorMessage);
		object[] codeAndMessage = new object[] { errorCode, errorMessage };
		if (operation == PhotonMessageCode.CreateRoom) SendMonoMessage("OnPhotonCreateRoomFailed", (object)codeAndMessage);
		else if (operation == PhotonMessageCode.JoinRandomRoom) SendMonoMessage("OnPhotonRandomJoinFailed", (object)codeAndMessage);
		else SendMonoMessage("OnPhotonJoinRoomFailed", (object)codeAndMessage);
	}

	PhotonPlayer AddPlayer(object[] entry)
	{
		PhotonPlayer player = new PhotonPlayer(false, (int)entry[0], (string)entry[1]);
		player.customProperties.MergeProperties((Hashtable)entry[2]);
		actors[player.ID] = player;
		UpdatePlayerList();
		return player;
	}

	void OnPlayerLeft(int actorId, int newMasterId)
	{
		PhotonPlayer player;
		if (CurrentRoom == null || !actors.TryGetValue(actorId, out player)) return;
		actors.Remove(actorId);
		UpdatePlayerList();
		if (newMasterId != 0) SwitchMasterClient(newMasterId);
		SendMonoMessage("OnPhotonPlayerDisconnected", player);
	}

	void OnPlayerPropertiesChanged(int actorId, string name, Hashtable changes)
	{
		PhotonPlayer player;
		if (CurrentRoom == null || !actors.TryGetValue(actorId, out player)) return;
		if (name != null) player.SetName(name);
		if (changes == null) changes = new Hashtable();
		player.customProperties.MergeProperties(changes);
		SendMonoMessage("OnPhotonPlayerPropertiesChanged", (object)new object[] { player, changes });
	}

	void SwitchMasterClient(int actorId)
	{
		MasterClientId = actorId;
		PhotonPlayer player;
		actors.TryGetValue(actorId, out player);
		SendMonoMessage("OnMasterClientSwitched", player);
	}

	void UpdatePlayerList()
	{
		PhotonPlayer[] list = new PhotonPlayer[actors.Count];
		actors.Values.CopyTo(list, 0);
		PlayerList = list;
		if (CurrentRoom != null) CurrentRoom.playerCountField = list.Length;
	}

	void LeftRoomCleanup()
	{
		bool wasInRoom = CurrentRoom != null;
		CurrentRoom = null;
		actors.Clear();
		PlayerList = new PhotonPlayer[] { LocalPlayer };
		MasterClientId = 0;
		LocalPlayer.ID = -1;
		RoomList = new RoomInfo[0];
		if (wasInRoom) SendMonoMessage("OnLeftRoom");
	}

	void OnDisconnected(int cause)
	{
		bool requested = State == ClientState.Disconnecting;
		bool wasInitialConnect = IsInitialConnect;
		LeftRoomCleanup();
		State = ClientState.Disconnected;
		if (!requested)
		{
			SendMonoMessage(wasInitialConnect ? "OnFailedToConnectToPhoton" : "OnConnectionFail", (DisconnectCause)cause);
		}
		SendMonoMessage("OnDisconnectedFromPhoton");
	}

	// Calls by name

	/// <summary>Calls the [PunRPC] method of that name on each component of the view's GameObject that has it.</summary>
	void ExecuteRpc(int viewId, string methodName, object[] parameters)
	{
		PhotonView view;
		if (!views.TryGetValue(viewId, out view) || view == null)
		{
			Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
			return;
		}
		bool found = false;
		foreach (MonoBehaviour behaviour in view.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (behaviour.gameObject != view.gameObject) continue;
			foreach (MethodInfo method in RpcMethods(behaviour.GetType()))
			{
				if (method.Name != methodName) continue;
				object[] arguments = MatchArguments(method.GetParameters(), parameters);
				if (arguments == null) continue;
				found = true;
				Engine.Send(behaviour, method, arguments);
				break;
			}
		}
		if (!found)
		{
			Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + parameters.Length + " argument(s)");
		}
	}

	static MethodInfo[] RpcMethods(Type type)
	{
		MethodInfo[] methods;
		if (!rpcMethods.TryGetValue(type, out methods))
		{
			List<MethodInfo> list = new List<MethodInfo>();
			foreach (MethodInfo method in DeclaredMethods(type))
			{
				if (method.IsDefined(typeof(PunRPC), true)) list.Add(method);
			}
			methods = list.ToArray();
			rpcMethods.Add(type, methods);
		}
		return methods;
	}

	/// <summary>The arguments for a method, or null when they don't fit; a single object[] parameter takes them all.</summary>
	static object[] MatchArguments(ParameterInfo[] parameterInfos, object[] parameters)
	{
		if (parameterInfos.Length == 1 && parameterInfos[0].ParameterType == typeof(object[])) return new object[] { parameters };
		// In PUN, an RPC method whose last parameter is a PhotonMessageInfo also matches, because
		// PUN appends that info itself. Here such a method matches only when the caller passed the
		// info among its parameters, so otherwise it is not called.
		if (parameterInfos.Length != parameters.Length) return null;
		for (int i = 0; i < parameters.Length; i++)
		{
			Type type = parameterInfos[i].ParameterType;
			if (parameters[i] == null ? type.IsValueType : !type.IsInstanceOfType(parameters[i])) return null;
		}
		return parameters;
	}

	/// <summary>Calls the method of that name, taking these arguments, on every live MonoBehaviour that has one.</summary>
	internal static void SendMonoMessage(string methodName, params object[] args)
	{
		foreach (MonoBehaviour behaviour in Engine.LiveBehaviours())
		{
			MethodInfo method = CallbackMethod(behaviour.GetType(), methodName, args.Length);
			if (method != null) Engine.Send(behaviour, method, args);
		}
	}

	static MethodInfo CallbackMethod(Type type, string methodName, int argumentCount)
	{
		Dictionary<string, MethodInfo> methods;
		if (!callbackMethods.TryGetValue(type, out methods))
		{
			methods = new Dictionary<string, MethodInfo>();
			callbackMethods.Add(type, methods);
		}
		MethodInfo found;
		if (!methods.TryGetValue(methodName, out found))
		{
			foreach (MethodInfo method in DeclaredMethods(type))
			{
				// A callback is found here only when its parameter count equals the argument
				// count. PUN classic delivers callbacks with Unity's SendMessage, which also calls
				// a method of that name declared with no parameters.
				if (method.Name == methodName && method.GetParameters().Length == argumentCount)
				{
					found = method;
					break;
				}
			}
			methods.Add(methodName, found);
		}
		return found;
	}

	/// <summary>The instance methods of the type and its bases below MonoBehaviour, private ones too, the type's own first.</summary>
	static List<MethodInfo> DeclaredMethods(Type type)
	{
		List<MethodInfo> list = new List<MethodInfo>();
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			list.AddRange(t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
		}
		return list;
	}
}
