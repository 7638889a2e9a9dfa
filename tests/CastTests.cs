using System;
using System.Linq;
using Xunit;

/// <summary>
/// The second-screen cast display from the start: the overlay's cast button, the devices that the
/// Google Cast stand-in lists (GAME_CAST_DEVICES), the exclusion list of the server stand-in
/// (GAME_SERVER_CAST_EXCLUSIONS). One adult signs up for the class; each test restarts the game.
/// </summary>
public class CastTests : IClassFixture<CastTests.SignedUp>
{
	public sealed class SignedUp : IDisposable
	{
		public readonly GameRun run = new GameRun();

		public SignedUp()
		{
			run.Play(GameRun.SignUp);
		}

		public void Dispose()
		{
			run.Dispose();
		}
	}

	static readonly string[] CastButton = { "wait 8", "click overlay/groupCast/btnCast", "wait 2" };

	readonly GameRun run;

	public CastTests(SignedUp signedUp)
	{
		run = signedUp.run;
		run.settings.Remove("GAME_CAST_DEVICES");
	}

	[Fact]
	public void TheCastScreensFollowASinglePlayerGameUntilDisconnected()
	{
		run.settings["GAME_CAST_DEVICES"] = "tv1:Living Room,tv2:Kitchen";

		string output = run.Play(CastButton.Concat(new string[] {
			"click overlay/groupPopup/contentCastDevices/Mask/scrollContent/itemCast0/btn", "wait 2",
			"click home/Buttons Over 13/btnSingle", "wait 3", "click overlay/groupPopup/groupButtons/btnNo", "wait 2",
			"click overlay/btnNext", "wait 2", "click overlay/groupPopup/groupButtons/btnOk", "wait 3",
			"click settingsPlayers/sectionHost/btnAddRobot", "wait 2", "show settingsPlayers/groupPlayers", "show UICast/settingsPlayers/group",
			"click overlay/btnNext", "wait 6",
			"click game/Footer/btnMore", "wait 1", "click overlay/groupCast/btnCast", "wait 1",
			"click overlay/groupPopup/contentCastConnected/btnDisconnect", "wait 2",
			// Leaves the game, so that the next start shows no game to continue.
			"click game/Settings/Container/btnQuit", "wait 1", "click overlay/groupPopup/groupButtons/btnOk", "wait 3"
		}).ToArray());

		string[] steps = { "popup: popup_castConnectToDevice", "Cast: session started on Living Room", "cast: settingsMap",
			"cast: settingsPlayers", "cast: game", "popup: popup_castConnected", "Cast: session ended", "cast: idle" };
		int at = 0;
		foreach (string step in steps)
		{
			int next = output.IndexOf(step, at, StringComparison.Ordinal);
			Assert.True(next >= 0, "missing, or out of order: " + step + "\n" + output);
			at = next;
		}
		Assert.DoesNotContain("Exception", output);
		// The cast lobby shows every player of the phone's lobby, the robot added there too.
		int players = output.Split('\n').Count(l => l.StartsWith("text settingsPlayers/groupPlayers/", StringComparison.Ordinal) && l.Contains("/txtName: "));
		Assert.Equal(4, players);
		Assert.Equal(players, output.Split('\n').Count(l => l.StartsWith("text UICast/settingsPlayers/group/", StringComparison.Ordinal) && l.Contains("/txtName: ")));
	}

	[Fact]
	public void WithNoDeviceNamedTheNoDevicesPopupOpens()
	{
		string output = run.Play(CastButton);

		Assert.Contains("popup: popup_castNoCastDeviceFound", output);
		Assert.DoesNotContain("popup: popup_castConnectToDevice", output);
	}

	[Fact]
	public void AnExcludedDeviceIsRefusedBeforeTheMemoryCheck()
	{
		run.settings["GAME_CAST_DEVICES"] = "tv1:Living Room";
		// The game's device model is the machine's name.
		run.server.store.settings["GAME_SERVER_CAST_EXCLUSIONS"] = "Some Phone," + Environment.MachineName;
		try
		{
			string output = run.Play(CastButton);

			Assert.Contains("popup: popup_castBadOSVersion", output);
			Assert.DoesNotContain("MEM: ", output);
			Assert.DoesNotContain("popup: popup_castConnectToDevice", output);
		}
		finally
		{
			run.server.store.settings.Remove("GAME_SERVER_CAST_EXCLUSIONS");
		}
	}
}
