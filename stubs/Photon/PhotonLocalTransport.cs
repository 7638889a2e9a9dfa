// Stand-in for the network connection of Photon's client when no relay is set: the client talks to a
// room service inside this process, and every message it gets is a copy, as if it came over the wire.
using System;

internal sealed class PhotonLocalTransport : IPhotonTransport
{
	static readonly PhotonRoomService service = new PhotonRoomService();

	int connection;
	Action<PhotonMessage> receive;

	public void Connect(string app, Action<PhotonMessage> receive)
	{
		this.receive = receive;
		connection = service.Connect(app, delegate(PhotonMessage message) { receive(message.Copy()); });
	}

	public void Send(PhotonMessage operation)
	{
		service.Receive(connection, operation);
	}

	public void Disconnect()
	{
		service.Disconnect(connection);
		receive(new PhotonMessage(PhotonMessageCode.Disconnected, 0));
	}

	public int ServerTimestamp
	{
		get { return service.ServerTimestamp; }
	}
}
