// Stand-in for PUN classic's PhotonPlayer: a player in the current room (the local one also outside it),
// with its actor ID (-1 outside a room), name and custom properties. Players are equal when their IDs are.
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonPlayer
{
	readonly bool isLocalField;
	string nameField;
	readonly Hashtable customPropertiesField = new Hashtable();

	internal PhotonPlayer(bool isLocal, int actorId, string name)
	{
		isLocalField = isLocal;
		ID = actorId;
		nameField = name;
	}

	public int ID { get; internal set; }

	public bool isLocal
	{
		get { return isLocalField; }
	}

	public bool isMasterClient
	{
		get { return PhotonNetwork.networkingPeer.CurrentRoom != null && PhotonNetwork.networkingPeer.MasterClientId == ID; }
	}

	/// <summary>Only the local player's name can be set; in a room the others get it.</summary>
	public string name
	{
		get { return nameField; }
		set
		{
			if (!isLocalField)
			{
				Debug.LogError("Error: Cannot change the name of a remote player!");
				return;
			}
			if (value == null || value == nameField) return;
			nameField = value;
			PhotonNetwork.networkingPeer.OpSetPlayerProperties(ID, value, null, null);
		}
	}

	internal void SetName(string value)
	{
		nameField = value;
	}

	public Hashtable customProperties
	{
		get { return customPropertiesField; }
	}

	/// <summary>
	/// Without expected values the change applies here at once, with OnPhotonPlayerPropertiesChanged,
	/// and goes to the others in the room; with them, the room service applies it only if they hold, and
	/// then tells every player.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		bool checkExpected = expectedValues != null && expectedValues.Count > 0;
		if (!checkExpected) customPropertiesField.MergeProperties(propertiesToSet);
		PhotonNetwork.networkingPeer.OpSetPlayerProperties(ID, null, propertiesToSet, checkExpected ? expectedValues : null);
		if (!checkExpected) NetworkingPeer.SendMonoMessage("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
	}

	public override bool Equals(object other)
	{
		PhotonPlayer player = other as PhotonPlayer;
		return player != null && player.ID == ID;
	}

	public override int GetHashCode()
	{
		return ID;
	}
}
