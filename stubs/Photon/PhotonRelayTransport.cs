// Stand-in for the network connection of Photon's client when a relay is set: the setting
// GAME_PHOTON_RELAY (environment variable, host:port, e.g. 127.0.0.1:5055) names the relay server
// (stubs/PhotonRelay) that hosts the room service for every game process. Connecting, sending and
// receiving run on background threads; what arrives waits in the client peer's queue for the player
// loop. While connected, game time keeps to the wall clock, as the other processes run in real time.
// A connection that fails or ends without the client closing it reports Disconnected with its cause.
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

internal sealed class PhotonRelayTransport : IPhotonTransport, IDisposable
{
	readonly string address;
	readonly PhotonWireConnection connection = new PhotonWireConnection();
	Action<PhotonMessage> receive;
	int reported;
	bool holdsRealTime;

	PhotonRelayTransport(string address)
	{
		this.address = address;
	}

	/// <summary>The transport to the relay that GAME_PHOTON_RELAY names, or null when it is not set.</summary>
	internal static PhotonRelayTransport FromSetting()
	{
		string address = Environment.GetEnvironmentVariable("GAME_PHOTON_RELAY");
		return string.IsNullOrEmpty(address) ? null : new PhotonRelayTransport(address);
	}

	public void Connect(string app, Action<PhotonMessage> receive)
	{
		this.receive = receive;
		EngineHost.BeginRealTime();
		holdsRealTime = true;
		connection.Send(new PhotonMessage(PhotonMessageCode.Connected, app));
		Thread thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Name = "Photon relay";
		thread.Start();
	}

	void Run()
	{
		DisconnectCause cause = DisconnectCause.Exception;
		try
		{
			int colon = address.LastIndexOf(':');
			if (colon <= 0) throw new FormatException("GAME_PHOTON_RELAY is not host:port");
			TcpClient client = new TcpClient();
			client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
			if (connection.Run(client, receive)) cause = DisconnectCause.DisconnectByServer;
		}
		catch (Exception e)
		{
			if (!(e is SocketException || e is FormatException || e is OverflowException || e is ArgumentException)) throw;
			Debug.LogWarning("Photon relay " + address + ": " + e.Message);
		}
		connection.Close(false);
		Report((int)cause);
	}

	/// <summary>The last message of the connection, sent once.</summary>
	void Report(int cause)
	{
		if (Interlocked.Exchange(ref reported, 1) == 0) receive(new PhotonMessage(PhotonMessageCode.Disconnected, cause));
	}

	public void Send(PhotonMessage operation)
	{
		connection.Send(operation);
	}

	/// <summary>What is queued is still sent; the relay then closes the connection.</summary>
	public void Disconnect()
	{
		connection.Close(true);
		Report(0);
	}

	/// <summary>Called on the player loop once the connection's Disconnected message is handled.</summary>
	public void Dispose()
	{
		if (!holdsRealTime) return;
		holdsRealTime = false;
		EngineHost.EndRealTime();
	}

	/// <summary>The relay listens on this machine, so its clock is this one.</summary>
	public int ServerTimestamp
	{
		get { return Environment.TickCount; }
	}
}
