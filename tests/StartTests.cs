/*
 * Each test boots the game in a process of its own through GameRun and checks the screens it
 * prints. A new user reaches the age screen, also under a French locale. A server that answers the
 * first call with error 32 and then never answers lets the boot go on. A signed-up user restarts
 * to home. The back key at home asks to quit.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class StartTests
{
	[Fact]
	public void ANewUserBootsToTheAgeScreen()
	{
		using (GameRun run = new GameRun())
		{
			string output = run.Play("wait 8");

			Assert.Contains("screen: loading", output);
			Assert.Contains("screen: age", output);
			Assert.DoesNotContain("Exception", output);
		}
		// A system that writes numbers with a decimal comma boots the same way.
		using (GameRun run = new GameRun())
		{
			run.settings["LC_ALL"] = "fr_FR.UTF-8";
			string output = run.Play("wait 8");

			Assert.Contains("screen: age", output);
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void AServerThatDropsTheNewSessionItAskedForLetsTheBootGoOnAfterTheTimeout()
	{
		// The server asks for a new session (error 32) and never answers that request: the game
		// waits for it no longer than its timeout, then boots on to the age screen.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		using (HttpListener server = new HttpListener())
		using (GameRun run = new GameRun())
		{
			server.Prefixes.Add(url + "/");
			server.Start();
			int calls = 0;
			Task.Run(() =>
			{
				while (server.IsListening)
				{
					HttpListenerContext call = server.GetContext();
					// Only the first call gets the error 32 reply. Later calls are counted but
					// never answered or closed, so the game's session request hangs until its own
					// timeout.
					if (Interlocked.Increment(ref calls) > 1) continue;
					byte[] reply = System.Text.Encoding.UTF8.GetBytes("{\"error\":32}");
					call.Response.OutputStream.Write(reply, 0, reply.Length);
					call.Response.Close();
				}
			});
			run.settings["GAME_SERVER_URL"] = url;
			string output = run.Play("until screen: age");

			Assert.Contains("screen: age", output);
			// A count of two or more shows that the game made a further request after the error.
			Assert.True(calls >= 2, "the game did not ask for the new session");
		}
	}

	[Fact]
	public void AfterSigningUpARestartReachesHomeAsTheSameUser()
	{
		using (GameRun run = new GameRun())
		{
			string first = run.Play(GameRun.SignUp);
			Assert.Contains("screen: home", first);

			string again = run.Play("wait 8");

			Assert.Contains("screen: home", again);
			Assert.DoesNotContain("screen: age", again);
			Assert.Single(run.server.store.users);
		}
	}

	[Fact]
	public void TheBackKeyAtHomeAsksToQuitWhereNoStaysAndOkQuits()
	{
		const string Popup = "overlay/groupPopup/groupButtons/";
		using (GameRun run = new GameRun())
		{
			string output = run.Play(GameRun.Lines(GameRun.SignUp, "back", "wait 1", "click " + Popup + "btnNo", "wait 1", "show home/Profile Button/panelInfo/txtName",
				"back", "wait 1", "click " + Popup + "btnOk", "wait 2", "show home/Profile Button/panelInfo/txtName"));

			// Splitting on the popup line gives three pieces when the popup showed exactly twice.
			// Piece 1 lies between the two popups, after No; piece 2 follows Ok, when the game has
			// quit.
			string[] asked = output.Split("popup: popup_quitApp");
			Assert.Equal(3, asked.Length);
			Assert.Contains("text home/Profile Button/panelInfo/txtName", asked[1]);
			Assert.DoesNotContain("text home/Profile Button", asked[2]);
		}
	}
}
