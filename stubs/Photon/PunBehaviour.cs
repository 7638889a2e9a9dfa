// Stand-in for PUN classic's Photon.PunBehaviour: a MonoBehaviour with PUN's callbacks as virtual methods,
// which PhotonNetwork calls by name on every live MonoBehaviour that has them.
using ExitGames.Client.Photon;

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public virtual void OnConnectedToPhoton()
		{
		}

		public virtual void OnJoinedLobby()
		{
		}

		public virtual void OnReceivedRoomListUpdate()
		{
		}

		public virtual void OnCreatedRoom()
		{
		}

		public virtual void OnJoinedRoom()
		{
		}

		/// <summary>codeAndMsg holds the error code (short) and the message.</summary>
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
		}

		/// <summary>codeAndMsg holds the error code (short) and the message.</summary>
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
		{
		}

		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
		}

		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
		{
		}

		/// <summary>playerAndUpdatedProps holds the PhotonPlayer and the Hashtable of changed properties.</summary>
		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
		}

		public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
		{
		}

		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
		{
		}

		public virtual void OnLeftRoom()
		{
		}

		public virtual void OnDisconnectedFromPhoton()
		{
		}

		public virtual void OnConnectionFail(DisconnectCause cause)
		{
		}
	}
}
