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
}
