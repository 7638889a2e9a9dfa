// Stand-in for the game's REST server: the HTTP and protocol part. It listens on the loopback
// address only and speaks the protocol of the game's ServerSession: POST /call/<endpoint id> (and
// /call/pushCache for the calls the client cached while offline), headers X-Risk-Version and
// X-Risk-Session, a body that is the MiniJSON text of the parameters plus "c" (the device id),
// encrypted with Des56Bit keyed by the session. A success answers
// {"s": {"s": session}, "p": payload encrypted with that session, "callTracker": ...}; a failure
// answers {"error": code, "message": ..., "extra": ...}. Settings (environment variables):
// GAME_SERVER_MAINTENANCE=<seconds> answers every call with maintenance (13) for that long, and
// GAME_SERVER_MIN_VERSION answers a sessionInit from an older client with 51 (update required).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class CallError : Exception
{
	public int code;
	public string extra;

	public CallError(int code, string message) : this(code, message, null) { }

	public CallError(int code, string message, string extra) : base(message)
	{
		this.code = code;
		this.extra = extra;
	}
}

/// <summary>
/// One call: its endpoint, the caller's session and the parameters it sent.
/// </summary>
public class Call
{
	public ServerStore store;
	public string endpoint;
	public Session session;
	public Dictionary<string, object> args;

	public User user { get { return session.user; } }

	public User RequireUser()
	{
		if (session.user == null)
		{
			throw new CallError(401, "Not logged in");
		}
		return session.user;
	}

	public bool Has(string key)
	{
		return args.ContainsKey(key) && args[key] != null;
	}

	public long Long(string key)
	{
		long value;
		if (!TryLong(key, out value))
		{
			throw new CallError(20, "Parameter '" + key + "' missing or not a number");
		}
		return value;
	}

	public long Long(string key, long otherwise)
	{
		long value;
		return TryLong(key, out value) ? value : otherwise;
	}

	bool TryLong(string key, out long value)
	{
		value = 0;
		if (!Has(key))
		{
			return false;
		}
		object raw = args[key];
		if (raw is long)
		{
			value = (long)raw;
			return true;
		}
		if (raw is double)
		{
			value = (long)(double)raw;
			return true;
		}
		if (raw is bool)
		{
			value = (bool)raw ? 1 : 0;
			return true;
		}
		return long.TryParse(raw.ToString(), out value);
	}

	public string Text(string key)
	{
		if (!Has(key))
		{
			throw new CallError(20, "Parameter '" + key + "' missing");
		}
		return args[key].ToString();
	}

	public string Text(string key, string otherwise)
	{
		return Has(key) ? args[key].ToString() : otherwise;
	}
}

public delegate Dictionary<string, object> CallHandler(Call call);

public class GameServerStandIn
{
	public const int DefaultPort = 5080;

	public readonly ServerStore store = new ServerStore();
	Dictionary<string, CallHandler> handlers = new Dictionary<string, CallHandler>();
	HttpListener listener;
	Thread thread;
	long calls;

	public int Port { get; private set; }

	public string Url { get { return "http://127.0.0.1:" + Port; } }

	public GameServerStandIn()
	{
		SessionCalls.Register(handlers);
		ProfileCalls.Register(handlers);
		FriendCalls.Register(handlers);
		GameCalls.Register(handlers);
	}

	/// <summary>
	/// Starts listening on 127.0.0.1 at the port; 0 takes a free port.
	/// </summary>
	public void Start(int port)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Port = port;
		listener = new HttpListener();
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		if (listener == null)
		{
			return;
		}
		listener.Close();
		thread.Join();
		listener = null;
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Handle(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("request failed: " + e.Message);
				context.Response.Abort();
			}
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		string path = request.Url.AbsolutePath;
		if (request.HttpMethod != "POST" || !path.StartsWith("/call/", StringComparison.Ordinal))
		{
			response.StatusCode = 404;
			response.Close();
			return;
		}
		string body;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
		{
			body = reader.ReadToEnd();
		}
		string sessionId = request.Headers["X-Risk-Session"] ?? string.Empty;
		string reply = Answer(path.Substring("/call/".Length), sessionId, body, request.RemoteEndPoint.Address.ToString());
		byte[] bytes = Encoding.UTF8.GetBytes(reply);
		response.ContentType = "application/json";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
	}

	string Answer(string endpoint, string sessionId, string body, string ip)
	{
		Session session = null;
		try
		{
			string maintenance = store.Setting("GAME_SERVER_MAINTENANCE");
			if (!string.IsNullOrEmpty(maintenance))
			{
				long seconds;
				throw new CallError(13, "Server maintenance", long.TryParse(maintenance.Trim(), out seconds) ? seconds.ToString() : null);
			}
			Dictionary<string, object> args = Decode(body, sessionId);
			if (args == null)
			{
				throw new CallError(20, "Request invalid");
			}
			string deviceId = args.ContainsKey("c") && args["c"] != null ? args["c"].ToString() : string.Empty;
			store.sessions.TryGetValue(sessionId, out session);
			if (session != null && session.deviceId != deviceId)
			{
				session = null;
			}
			if (endpoint == "sessionInit")
			{
				CheckVersion(store, args);
				if (session == null)
				{
					session = store.NewSession(deviceId);
				}
			}
			else if (session == null)
			{
				throw new CallError(32, "Invalid session");
			}
			session.ip = ip;
			if (session.user != null)
			{
				session.user.lastSeen = ServerStore.Now();
			}
			Dictionary<string, object> payload = endpoint == "pushCache" ? PushCache(session, args) : Dispatch(endpoint, session, args);
			Log(endpoint, session, "ok");

			Dictionary<string, object> sessionData = new Dictionary<string, object>();
			sessionData["s"] = session.id;
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["s"] = sessionData;
			reply["p"] = Des56Bit.Encrypt(MiniJSON.Json.Serialize(payload), session.id);
			reply["callTracker"] = "call-" + (++calls);
			return MiniJSON.Json.Serialize(reply);
		}
		catch (CallError e)
		{
			Log(endpoint, session, "error " + e.code + " " + e.Message);
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["error"] = (long)e.code;
			reply["message"] = e.Message;
			if (e.extra != null)
			{
				reply["extra"] = e.extra;
			}
			return MiniJSON.Json.Serialize(reply);
		}
	}

	static Dictionary<string, object> Decode(string body, string key)
	{
		try
		{
			return MiniJSON.Json.Deserialize(Des56Bit.Decrypt(body, key)) as Dictionary<string, object>;
		}
		catch (FormatException)
		{
			return null;
		}
	}

	Dictionary<string, object> Dispatch(string endpoint, Session session, Dictionary<string, object> args)
	{
		CallHandler handler;
		if (!handlers.TryGetValue(endpoint, out handler))
		{
			throw new CallError(20, "Unknown call '" + endpoint + "'");
		}
		Call call = new Call();
		call.store = store;
		call.endpoint = endpoint;
		call.session = session;
		call.args = args;
		return handler(call);
	}

	/// <summary>
	/// Runs the calls that the client cached while it could not reach the server, in order. Each
	/// was encrypted with the session of its time: this session or an earlier one of the device.
	/// </summary>
	Dictionary<string, object> PushCache(Session session, Dictionary<string, object> args)
	{
		List<object> cached = args.ContainsKey("data") ? args["data"] as List<object> : null;
		if (cached == null)
		{
			throw new CallError(20, "Request invalid");
		}
		foreach (object entry in cached)
		{
			Dictionary<string, object> item = entry as Dictionary<string, object>;
			if (item == null || !item.ContainsKey("name") || !item.ContainsKey("data"))
			{
				continue;
			}
			string endpoint = item["name"] as string;
			Dictionary<string, object> callArgs = Decode(item["data"] as string ?? string.Empty, session.id);
			foreach (Session earlier in store.sessions.Values)
			{
				if (callArgs == null && earlier != session && earlier.deviceId == session.deviceId)
				{
					callArgs = Decode(item["data"] as string ?? string.Empty, earlier.id);
				}
			}
			try
			{
				if (callArgs == null)
				{
					throw new CallError(20, "Request invalid");
				}
				Dispatch(endpoint, session, callArgs);
				Log("pushCache/" + endpoint, session, "ok");
			}
			catch (CallError e)
			{
				Log("pushCache/" + endpoint, session, "error " + e.code + " " + e.Message);
			}
		}
		return Status();
	}

	/// <summary>
	/// With GAME_SERVER_MIN_VERSION set, a client whose version ("v") is lower must update.
	/// </summary>
	static void CheckVersion(ServerStore store, Dictionary<string, object> args)
	{
		string minimum = store.Setting("GAME_SERVER_MIN_VERSION");
		if (string.IsNullOrEmpty(minimum))
		{
			return;
		}
		string version = args.ContainsKey("v") && args["v"] != null ? args["v"].ToString() : string.Empty;
		string[] have = version.Split('.');
		string[] need = minimum.Trim().Split('.');
		for (int i = 0; i < Math.Max(have.Length, need.Length); i++)
		{
			long a = 0;
			long b = 0;
			if (i < have.Length)
			{
				long.TryParse(have[i], out a);
			}
			if (i < need.Length)
			{
				long.TryParse(need[i], out b);
			}
			if (a != b)
			{
				if (a < b)
				{
					throw new CallError(51, "Update required: version " + minimum + " or newer");
				}
				return;
			}
		}
	}

	static void Log(string endpoint, Session session, string outcome)
	{
		string user = session != null && session.user != null ? session.user.id.ToString() : "-";
		Console.WriteLine(endpoint + " user " + user + " " + outcome);
	}

	public static Dictionary<string, object> Status()
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload["status"] = "OK";
		return payload;
	}
}
