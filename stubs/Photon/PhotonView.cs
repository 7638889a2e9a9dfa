// Stand-in for PUN classic's PhotonView, PunRPC and PhotonTargets: a PhotonView names its GameObject on
// the network by viewID, and RPC calls a [PunRPC] method by name on the components of that GameObject,
// for the players that the target names, with the parameter values as sent.
using System;
using UnityEngine;

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered,
	OthersBuffered
}

/// <summary>Marks a method that RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonView : MonoBehaviour
{
	int viewIdField;

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			viewIdField = value;
			PhotonNetwork.networkingPeer.RegisterView(this);
		}
	}

	/// <summary>
	/// Buffered calls are kept by the room and sent to players who join later. All and AllBuffered run here at
	/// once, and MasterClient too when this client is the master client.
	/// </summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.networkingPeer.RPC(this, methodName, target, parameters);
	}
}
