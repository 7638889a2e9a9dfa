// Stand-in for UnityEngine.WWW: real HTTP through HttpClient, asynchronous, polled by the game
// (isDone). WWW(url) sends a GET, WWW(url, bytes, headers) a POST of the bytes. The game's fixed
// server address is pointed elsewhere by the setting GAME_SERVER_URL (environment variable, e.g.
// http://127.0.0.1:5080): it replaces the scheme, host and port of every request to
// api.boardgame.example; unset, requests go where they are addressed. While a request is in
// flight, game time keeps to the wall clock (see Engine). As in the engine, a request has no
// timeout of its own: it waits until the server answers or the game disposes of it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		const string ServerHost = "api.boardgame.example";
		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		static readonly List<WWW> s_Pending = new List<WWW>();

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Address(url));
			}
			catch (Exception e)
			{
				Complete(null, e.Message);
				return;
			}
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
					request.Content.Headers.Remove(h.Key);
					request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			s_Pending.Add(this);
			Task.Run(() => Send(request));
		}

		static Uri Address(string url)
		{
			Uri uri = new Uri(url);
			string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(server) || !string.Equals(uri.Host, ServerHost, StringComparison.OrdinalIgnoreCase)) return uri;
			Uri to = new Uri(server);
			UriBuilder b = new UriBuilder(uri);
			b.Scheme = to.Scheme;
			b.Host = to.Host;
			b.Port = to.Port;
			return b.Uri;
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					Complete(body, error);
				}
			}
			catch (Exception e)
			{
				Complete(null, e.Message);
			}
		}

		void Complete(byte[] body, string error)
		{
			lock (m_Cancel)
			{
				if (m_Done) return;
				if (body != null) m_Bytes = body;
				m_Error = error;
				m_Done = true;
			}
		}

		/// <summary>Requests sent and not yet done.</summary>
		internal static int InFlight
		{
			get
			{
				s_Pending.RemoveAll(w => w.m_Done);
				return s_Pending.Count;
			}
		}

		public bool isDone { get { return m_Done; } }

		public string error { get { return m_Done ? m_Error : null; } }

		public string text
		{
			get
			{
				if (!m_Done) return string.Empty;
				return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
			}
		}

		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }

		/// <summary>A new texture of the image's size (its pixels are not decoded here); 8x8 when
		/// the body is no image, as the engine gives.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(8, 8);
				if (m_Done) t.LoadImage(m_Bytes);
				return t;
			}
		}

		public void Dispose()
		{
			Complete(null, "WWW was disposed");
			m_Cancel.Cancel();
		}
	}
}
