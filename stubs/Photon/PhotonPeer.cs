// Stand-in for ExitGames.Client.Photon.PhotonPeer (with ConnectionProtocol and TrafficStatsGameLevel):
// the low-level client peer of Photon's client library. It owns the connection (an IPhotonTransport),
// keeps the operations until SendOutgoingCommands sends them, keeps what arrives (from any thread) until
// DispatchIncomingCommands hands it on, and measures the game-level traffic timings. The room service
// stands in for servers across the internet: what arrives is handed on one round trip (RoundTrip ms)
// after it came, in order, and entering a room takes three, as the client goes from the master server to
// the room's game server (the master's answer, connecting there, the operation there).
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public enum ConnectionProtocol
	{
		Udp
	}

	public class TrafficStatsGameLevel
	{
		/// <summary>The longest time in milliseconds between two calls of DispatchIncomingCommands.</summary>
		public int LongestDeltaBetweenDispatching { get; internal set; }

		/// <summary>The longest time in milliseconds between two calls of SendOutgoingCommands.</summary>
		public int LongestDeltaBetweenSending { get; internal set; }
	}

	public abstract class PhotonPeer
	{
		/// <summary>The round trip in milliseconds to the cloud servers that the room service stands in for.</summary>
		internal const int RoundTrip = 60;

		internal ConnectionProtocol TransportProtocol;

		IPhotonTransport transport;
		bool closing;
		readonly Queue<PhotonMessage> outgoing = new Queue<PhotonMessage>();
		readonly Queue<KeyValuePair<IPhotonTransport, PhotonMessage>> incoming = new Queue<KeyValuePair<IPhotonTransport, PhotonMessage>>();
		readonly Queue<int> incomingDue = new Queue<int>();
		int lastDue;

		bool trafficStatsEnabled;
		TrafficStatsGameLevel trafficStatsGameLevel = new TrafficStatsGameLevel();
		int lastDispatchTime;
		int lastSendTime;
		bool hasDispatched;
		bool hasSent;

		public bool TrafficStatsEnabled
		{
			get { return trafficStatsEnabled; }
			set
			{
				if (value && !trafficStatsEnabled) TrafficStatsReset();
				trafficStatsEnabled = value;
			}
		}

		public TrafficStatsGameLevel TrafficStatsGameLevel
		{
			get { return trafficStatsGameLevel; }
		}

		public void TrafficStatsReset()
		{
			trafficStatsGameLevel = new TrafficStatsGameLevel();
			hasDispatched = false;
			hasSent = false;
		}

		internal bool HasConnection
		{
			get { return transport != null && !closing; }
		}

		internal int ServerTimeInMilliSeconds
		{
			get { return transport != null ? transport.ServerTimestamp : Environment.TickCount; }
		}

		/// <summary>Opens a connection through transport; what arrives from an earlier connection is dropped.</summary>
		internal void OpenConnection(IPhotonTransport transport, string app)
		{
			outgoing.Clear();
			closing = false;
			this.transport = transport;
			transport.Connect(app, delegate(PhotonMessage message)
			{
				lock (incoming)
				{
					int due = unchecked(Environment.TickCount + RoundTrip * (message.code == PhotonMessageCode.JoinedRoom ? 3 : 1));
					if (unchecked(due - lastDue) < 0) due = lastDue;
					lastDue = due;
					incoming.Enqueue(new KeyValuePair<IPhotonTransport, PhotonMessage>(transport, message));
					incomingDue.Enqueue(due);
				}
			});
		}

		/// <summary>Sends what is queued and closes the connection; its Disconnected message follows.</summary>
		internal void CloseConnection()
		{
			if (!HasConnection) return;
			SendOutgoingCommands();
			closing = true;
			outgoing.Clear();
			transport.Disconnect();
		}

		/// <summary>Queues an operation; it is copied now, as the real peer serialises it now.</summary>
		internal void EnqueueOperation(PhotonMessage operation)
		{
			if (HasConnection) outgoing.Enqueue(operation.Copy());
		}

		public void SendOutgoingCommands()
		{
			int now = Environment.TickCount;
			if (trafficStatsEnabled)
			{
				if (hasSent) trafficStatsGameLevel.LongestDeltaBetweenSending = Math.Max(trafficStatsGameLevel.LongestDeltaBetweenSending, unchecked(now - lastSendTime));
				hasSent = true;
				lastSendTime = now;
			}
			while (outgoing.Count > 0 && HasConnection)
			{
				transport.Send(outgoing.Dequeue());
			}
		}

		/// <summary>Hands every message that has arrived for the current connection, and is due, to OnMessage.</summary>
		internal void DispatchIncomingCommands()
		{
			int now = Environment.TickCount;
			if (trafficStatsEnabled)
			{
				if (hasDispatched) trafficStatsGameLevel.LongestDeltaBetweenDispatching = Math.Max(trafficStatsGameLevel.LongestDeltaBetweenDispatching, unchecked(now - lastDispatchTime));
				hasDispatched = true;
				lastDispatchTime = now;
			}
			while (true)
			{
				KeyValuePair<IPhotonTransport, PhotonMessage> item;
				lock (incoming)
				{
					if (incoming.Count == 0 || unchecked(incomingDue.Peek() - now) > 0) return;
					item = incoming.Dequeue();
					incomingDue.Dequeue();
				}
				if (item.Value.code == PhotonMessageCode.Disconnected)
				{
					// The connection is over: a transport that holds something lets go of it here.
					IDisposable ended = item.Key as IDisposable;
					if (ended != null) ended.Dispose();
				}
				if (item.Key != transport) continue;
				if (item.Value.code == PhotonMessageCode.Disconnected)
				{
					transport = null;
					closing = false;
					outgoing.Clear();
				}
				OnMessage(item.Value);
			}
		}

		internal abstract void OnMessage(PhotonMessage message);
	}
}
