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
			// This locale writes decimals with a comma, so number formatting or parsing that
			// depends on the current culture runs during boot.
			run.settings["LC_ALL"] = "fr_FR.UTF-8";
			string output = run.Play("wait 8");

			Assert.Contains("screen: age", output);
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void AfterSigningUpARestartReachesHomeAsTheSameUser()
	{
		using (GameRun run = new GameRun())
		{
			string first = run.Play(GameRun.SignUp);
			Assert.Contains("screen: home", first);

			// The same run keeps its data, so this is a restart of the signed-up user; exactly one
			// user may exist on the server.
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

			// Three pieces only if the quit popup appeared exactly twice. After "No" the name is
			// still shown; after "OK" it must not be, since the app has quit.
			string[] asked = output.Split("popup: popup_quitApp");
			Assert.Equal(3, asked.Length);
			Assert.Contains("text home/Profile Button/panelInfo/txtName", asked[1]);
			Assert.DoesNotContain("text home/Profile Button", asked[2]);
		}
	}
}
