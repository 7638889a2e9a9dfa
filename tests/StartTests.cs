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
}
