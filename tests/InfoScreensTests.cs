using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The screens that inform the player: news, the help centre and the credits with their links,
/// and what they report to analytics and achievements.
/// </summary>
public class InfoScreensTests
{
	[Fact]
	public void TheNewsScreenListsTheNewsAndReadsTheServersUnreadItems()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);
			run.server.store.settings["GAME_SERVER_NEWS"] = "2,critical";
			string output = run.Play("wait 8", "show home/News Button", "click home/News Button", "wait 2", "show news", "click overlay/btnBack", "wait 3", "show home/News Button");
			run.server.store.settings.Remove("GAME_SERVER_NEWS");

			Assert.Contains("text home/News Button/iconNewItems/txt: 2", output);
			Assert.Contains("screen: news", output);
			DataTypes.SheetNews news = new DataTypes.SheetNews();
			news.Init();
			foreach (DataTypes.News item in news)
			{
				Assert.Contains(item.copy, output);
			}
			// Back home, the badge is gone: the items were read.
			Assert.Single(Regex.Matches(output, "text home/News Button/iconNewItems"));
		}
	}

	[Fact]
	public void ALinkOpensOnlyWhenConfirmedAndThePrivacyLinkMailsSupport()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);

			string output = run.Play("wait 8", "click home/Credits Button", "wait 2",
				"click credits/btnFacebook/button", "wait 1", "click overlay/groupPopup/groupButtons/btnOk", "wait 1",
				"click credits/btnTwitter/button", "wait 1", "click overlay/groupPopup/groupButtons/btnNo", "wait 1",
				"click overlay/btnBack", "wait 2", "click home/Settings Button", "wait 2",
				"click settings/scrollRect/scrollContent/sectionHelpCenter/btnHelp", "wait 3", "click helpCenter/bkgMain/txtPrivacy", "wait 2",
				"tap helpCenter/bkgPrivacy/scroller/container/txt privacy", "wait 1");

			Assert.Contains("popup: ui_popup_externalLink", output);
			Assert.Contains("OpenURL: http://links.example/facebook", output);
			Assert.DoesNotContain("OpenURL: http://links.example/twitter", output);
			Assert.Contains("screen: helpCenter", output);
			Assert.Contains("AndroidSocialGate: Send an email: mail to privacy@studio.example", output);
		}
	}

	[Fact]
	public void ThePrivacyPageIsTrackedAndUnlocksItsAchievementOnGooglePlay()
	{
		using (GameRun run = new GameRun())
		{
			run.settings["GAME_GOOGLE_ACCOUNT"] = "2001:Gina";
			run.Play(GameRun.SignUp);

			string output = run.Play("wait 8", "click home/Settings Button", "wait 2",
				"click settings/scrollRect/scrollContent/sectionAccount/Google/btnGoogle/button", "wait 4",
				"click settings/scrollRect/scrollContent/sectionHelpCenter/btnHelp", "wait 3", "click helpCenter/bkgMain/txtPrivacy", "wait 2");

			Assert.Contains("Google Play: signed in as Gina (2001)", output);
			Assert.Contains("GoogleAnalyticsV4: screen screenName=Privacy Policy", output);
			Assert.Contains("Google Play: achievement unlocked: gp_a_clickPrivacyPolicy", output);
		}
	}
}
