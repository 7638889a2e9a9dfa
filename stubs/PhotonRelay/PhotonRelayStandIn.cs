// Stand-in for Photon's cloud servers: the relay. It hosts one PhotonRoomService (the room logic of the
// client stand-in: lobby, rooms with properties, joins, master client, RPC routing and buffering) behind
// a TCP listener on 127.0.0.1. Each connection is one client, and carries the messages of PhotonMessage
// as PhotonWire frames; the first one names the client's app. A connection that ends or drops is that
// client disconnecting: its player leaves its room (the master client switches, an empty room stays
// for its TTL).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class PhotonRelayStandIn
{
	public const int DefaultPort = 5055;

	readonly PhotonRoomService service = new PhotonRoomService();
	readonly List<PhotonWireConnection> connections = new List<PhotonWireConnection>();
	TcpListener listener;

	/// <summary>The port it listens on: the one Start was given, or the free one chosen for 0.</summary>
	public int Port { get; private set; }

	public void Start(int port)
	{
		TcpListener started = new TcpListener(IPAddress.Loopback, port);
		started.Start();
		lock (connections)
		{
			listener = started;
		}
		Port = ((IPEndPoint)started.LocalEndpoint).Port;
		Thread thread = new Thread(delegate() { Accept(started); });
		thread.IsBackground = true;
		thread.Name = "Photon relay";
		thread.Start();
	}

	/// <summary>Stops listening and closes every connection: each client is disconnected by the server.</summary>
	public void Stop()
	{
		lock (connections)
		{
			if (listener == null) return;
			listener.Stop();
			listener = null;
			foreach (PhotonWireConnection connection in connections) connection.Close(false);
			connections.Clear();
		}
	}

	void Accept(TcpListener accepting)
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = accepting.AcceptTcpClient();
			}
			catch (Exception e)
			{
				if (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) return;
				throw;
			}
			Thread thread = new Thread(delegate() { Serve(client); });
			thread.IsBackground = true;
			thread.Start();
		}
	}

	/// <summary>Carries one client's operations to the room service, and its events back.</summary>
	void Serve(TcpClient client)
	{
		PhotonWireConnection connection = new PhotonWireConnection();
		lock (connections)
		{
			if (listener == null)
			{
				client.Close();
				return;
			}
			connections.Add(connection);
		}
		int id = 0;
		try
		{
			connection.Run(client, delegate(PhotonMessage message)
			{
				if (id != 0) service.Receive(id, message);
				else if (message.code == PhotonMessageCode.Connected && message.args.Length == 1 && message.args[0] is string) id = service.Connect((string)message.args[0], connection.Send);
				else throw new InvalidOperationException("The first message does not name the app");
			});
		}
		catch (Exception e)
		{
			// An operation the room service cannot read ends that client's connection, and only that one.
			Console.WriteLine("Photon relay: connection dropped: " + e.Message);
		}
		finally
		{
			if (id != 0) service.Disconnect(id);
			lock (connections)
			{
				connections.Remove(connection);
			}
		}
	}
}
