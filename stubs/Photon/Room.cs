// Stand-in for PUN classic's RoomInfo, Room, RoomOptions and TypedLobby. A RoomInfo is an entry of the
// lobby's room list, with the properties the room lists for the lobby; the Room is the one the client is
// in, with all its custom properties, and its setters change it for every player.
using ExitGames.Client.Photon;

public class RoomInfo
{
	internal readonly string nameField;
	internal bool openField = true;
	internal bool visibleField = true;
	internal int maxPlayersField;
	internal int playerCountField;
	readonly Hashtable customPropertiesField = new Hashtable();

	internal RoomInfo(string name, Hashtable properties)
	{
		nameField = name;
		customPropertiesField.MergeProperties(properties);
	}

	public string name
	{
		get { return nameField; }
	}

	public bool open
	{
		get { return openField; }
	}

	public bool visible
	{
		get { return visibleField; }
	}

	public int maxPlayers
	{
		get { return maxPlayersField; }
	}

	public int playerCount
	{
		get { return playerCountField; }
	}

	public Hashtable customProperties
	{
		get { return customPropertiesField; }
	}

	/// <summary>Each of open (bool), visible (bool) and maxPlayers (int) is applied unless null.</summary>
	internal void SetState(object open, object visible, object maxPlayers)
	{
		if (open != null) openField = (bool)open;
		if (visible != null) visibleField = (bool)visible;
		if (maxPlayers != null) maxPlayersField = (int)maxPlayers;
	}
}

public class Room : RoomInfo
{
	internal Room(string name, Hashtable properties) : base(name, properties)
	{
	}

	public new bool open
	{
		get { return openField; }
		set
		{
			if (value == openField) return;
			openField = value;
			PhotonNetwork.networkingPeer.OpSetRoomState(value, null, null);
		}
	}

	public new bool visible
	{
		get { return visibleField; }
		set
		{
			if (value == visibleField) return;
			visibleField = value;
			PhotonNetwork.networkingPeer.OpSetRoomState(null, value, null);
		}
	}

	public new int maxPlayers
	{
		get { return maxPlayersField; }
		set
		{
			if (value == maxPlayersField) return;
			maxPlayersField = value;
			PhotonNetwork.networkingPeer.OpSetRoomState(null, null, value);
		}
	}

	/// <summary>
	/// Without expected values the change applies here at once, with OnPhotonCustomRoomPropertiesChanged,
	/// and goes to the others in the room; with them, the room service applies it only if they hold, and
	/// then tells every player.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		bool checkExpected = expectedValues != null && expectedValues.Count > 0;
		if (!checkExpected) customProperties.MergeProperties(propertiesToSet);
		PhotonNetwork.networkingPeer.OpSetRoomProperties(propertiesToSet, checkExpected ? expectedValues : null);
		if (!checkExpected) NetworkingPeer.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
	}
}

public class RoomOptions
{
	bool isVisible = true;
	bool isOpen = true;

	public bool IsVisible
	{
		get { return isVisible; }
		set { isVisible = value; }
	}

	public bool IsOpen
	{
		get { return isOpen; }
		set { isOpen = value; }
	}

	/// <summary>0 for no limit.</summary>
	public byte MaxPlayers { get; set; }

	public Hashtable CustomRoomProperties { get; set; }

	/// <summary>The keys of CustomRoomProperties that the lobby's room list shows and random matching can see.</summary>
	public string[] CustomRoomPropertiesForLobby { get; set; }

	/// <summary>Milliseconds a leaving player may stay inactive; the room service removes players at once.</summary>
	public int PlayerTtl;

	/// <summary>Milliseconds an empty room stays, so that it can be joined again by name.</summary>
	public int EmptyRoomTtl;
}

/// <summary>A lobby by name and type; the game passes null, the one default lobby.</summary>
public class TypedLobby
{
}
