// Stand-in for Photon's binary protocol: how the messages of PhotonMessage go over a TCP connection
// between the client and the relay server (stubs/PhotonRelay), which both use this file. A frame is
// an int length (little-endian) and a body: the message code, then its arguments as an object[] value.
// A value is a type tag and its contents; the types are those Photon can send that the game uses:
// bool, byte, short, int, long, float, double, string, Hashtable, UnityEngine.Vector3, object[] and
// arrays of those. The first frame a client sends is Connected with the app (id and game version).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

internal static class PhotonWire
{
	const int MaxFrame = 16 * 1024 * 1024;

	enum Tag : byte
	{
		Null,
		Bool,
		Byte,
		Short,
		Int,
		Long,
		Float,
		Double,
		String,
		Hashtable,
		Vector3,
		ObjectArray,
		Array
	}

	static readonly Dictionary<Type, Tag> tags = new Dictionary<Type, Tag>
	{
		{ typeof(bool), Tag.Bool },
		{ typeof(byte), Tag.Byte },
		{ typeof(short), Tag.Short },
		{ typeof(int), Tag.Int },
		{ typeof(long), Tag.Long },
		{ typeof(float), Tag.Float },
		{ typeof(double), Tag.Double },
		{ typeof(string), Tag.String },
		{ typeof(Hashtable), Tag.Hashtable },
		{ typeof(Vector3), Tag.Vector3 }
	};

	/// <summary>The frame of a message; it holds the values as they are now.</summary>
	public static byte[] Frame(PhotonMessage message)
	{
		MemoryStream buffer = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(buffer);
		writer.Write(0);
		writer.Write((byte)message.code);
		WriteValue(writer, message.args);
		writer.Seek(0, SeekOrigin.Begin);
		writer.Write((int)buffer.Length - 4);
		return buffer.ToArray();
	}

	/// <summary>The next message of the stream, or null where the stream ends between two frames.</summary>
	public static PhotonMessage Read(Stream stream)
	{
		byte[] header = new byte[4];
		if (!Fill(stream, header, true)) return null;
		int length = BitConverter.ToInt32(header, 0);
		if (length < 1 || length > MaxFrame) throw new InvalidDataException("Bad frame length " + length);
		byte[] body = new byte[length];
		Fill(stream, body, false);
		BinaryReader reader = new BinaryReader(new MemoryStream(body));
		PhotonMessageCode code = (PhotonMessageCode)reader.ReadByte();
		return new PhotonMessage(code, (object[])ReadValue(reader));
	}

	static bool Fill(Stream stream, byte[] buffer, bool endAllowed)
	{
		int done = 0;
		while (done < buffer.Length)
		{
			int count = stream.Read(buffer, done, buffer.Length - done);
			if (count == 0)
			{
				if (done == 0 && endAllowed) return false;
				throw new EndOfStreamException("The connection ended inside a frame");
			}
			done += count;
		}
		return true;
	}

	static Tag TagOf(Type type)
	{
		Tag tag;
		if (!tags.TryGetValue(type, out tag)) throw new NotSupportedException("Photon cannot send a value of type " + type);
		return tag;
	}

	static void WriteValue(BinaryWriter writer, object value)
	{
		if (value == null)
		{
			writer.Write((byte)Tag.Null);
			return;
		}
		Type type = value.GetType();
		if (type.IsArray)
		{
			Array array = (Array)value;
			if (type == typeof(object[])) writer.Write((byte)Tag.ObjectArray);
			else
			{
				writer.Write((byte)Tag.Array);
				writer.Write((byte)TagOf(type.GetElementType()));
			}
			writer.Write(array.Length);
			foreach (object item in array) WriteValue(writer, item);
			return;
		}
		Tag tag = TagOf(type);
		writer.Write((byte)tag);
		switch (tag)
		{
			case Tag.Bool: writer.Write((bool)value); break;
			case Tag.Byte: writer.Write((byte)value); break;
			case Tag.Short: writer.Write((short)value); break;
			case Tag.Int: writer.Write((int)value); break;
			case Tag.Long: writer.Write((long)value); break;
			case Tag.Float: writer.Write((float)value); break;
			case Tag.Double: writer.Write((double)value); break;
			case Tag.String: writer.Write((string)value); break;
			case Tag.Vector3:
				Vector3 vector = (Vector3)value;
				writer.Write(vector.x);
				writer.Write(vector.y);
				writer.Write(vector.z);
				break;
			case Tag.Hashtable:
				Hashtable table = (Hashtable)value;
				writer.Write(table.Count);
				foreach (KeyValuePair<object, object> entry in table)
				{
					WriteValue(writer, entry.Key);
					WriteValue(writer, entry.Value);
				}
				break;
		}
	}

	static object ReadValue(BinaryReader reader)
	{
		Tag tag = (Tag)reader.ReadByte();
		switch (tag)
		{
			case Tag.Null: return null;
			case Tag.Bool: return reader.ReadBoolean();
			case Tag.Byte: return reader.ReadByte();
			case Tag.Short: return reader.ReadInt16();
			case Tag.Int: return reader.ReadInt32();
			case Tag.Long: return reader.ReadInt64();
			case Tag.Float: return reader.ReadSingle();
			case Tag.Double: return reader.ReadDouble();
			case Tag.String: return reader.ReadString();
			case Tag.Vector3: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			case Tag.Hashtable:
				Hashtable table = new Hashtable();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					object key = ReadValue(reader);
					table[key] = ReadValue(reader);
				}
				return table;
			case Tag.ObjectArray:
			case Tag.Array:
				Type element = typeof(object);
				if (tag == Tag.Array)
				{
					Tag elementTag = (Tag)reader.ReadByte();
					foreach (KeyValuePair<Type, Tag> known in tags)
					{
						if (known.Value == elementTag) element = known.Key;
					}
					if (element == typeof(object)) throw new InvalidDataException("Bad array element tag " + elementTag);
				}
				Array array = Array.CreateInstance(element, reader.ReadInt32());
				for (int i = 0; i < array.Length; i++) array.SetValue(ReadValue(reader), i);
				return array;
		}
		throw new InvalidDataException("Bad value tag " + tag);
	}
}

/// <summary>
/// One end of a TCP connection that carries messages: Send queues a frame (made at once) for a writer
/// thread, so that the caller never waits on the network; Run reads the frames on the calling thread.
/// </summary>
internal sealed class PhotonWireConnection
{
	readonly BlockingCollection<byte[]> outgoing = new BlockingCollection<byte[]>();
	readonly object sync = new object();
	TcpClient client;
	bool closed;

	public void Send(PhotonMessage message)
	{
		byte[] frame = PhotonWire.Frame(message);
		lock (sync)
		{
			if (!outgoing.IsAddingCompleted) outgoing.Add(frame);
		}
	}

	/// <summary>
	/// Carries the connection: what Send queued (before too) is written, and each message read goes to
	/// receive, until the other end closes the connection (true) or it fails or is closed here (false).
	/// </summary>
	public bool Run(TcpClient client, Action<PhotonMessage> receive)
	{
		lock (sync)
		{
			if (outgoing.IsAddingCompleted)
			{
				client.Close();
				return false;
			}
			this.client = client;
		}
		client.NoDelay = true;
		NetworkStream stream = client.GetStream();
		Socket socket = client.Client;
		Thread writer = new Thread(delegate() { Write(stream, socket); });
		writer.IsBackground = true;
		writer.Start();
		try
		{
			PhotonMessage message;
			while ((message = PhotonWire.Read(stream)) != null) receive(message);
			return true;
		}
		catch (Exception e)
		{
			if (e is IOException || e is ObjectDisposedException || e is InvalidDataException) return false;
			throw;
		}
		finally
		{
			Close(false);
		}
	}

	void Write(NetworkStream stream, Socket socket)
	{
		try
		{
			foreach (byte[] frame in outgoing.GetConsumingEnumerable()) stream.Write(frame, 0, frame.Length);
			// Everything sent: the other end reads to the end and closes.
			socket.Shutdown(SocketShutdown.Send);
		}
		catch (Exception e)
		{
			if (!(e is IOException || e is ObjectDisposedException || e is SocketException)) throw;
			Close(false);
		}
	}

	/// <summary>Closes the connection; with drain, what is queued is sent first.</summary>
	public void Close(bool drain)
	{
		lock (sync)
		{
			if (!outgoing.IsAddingCompleted) outgoing.CompleteAdding();
			if (drain || closed) return;
			closed = true;
			if (client != null) client.Close();
		}
	}
}
