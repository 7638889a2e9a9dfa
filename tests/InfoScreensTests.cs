using System;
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
			// Items are split by ';' and their fields by '|'. The third field of the first item
			// marks it critical. Two items make the home badge read 2, and only their titles and
			// bodies reach the news text.
			run.server.store.settings["GAME_SERVER_NEWS"] = "Server move|The server moves on Monday night.|critical;New map|A map of Europe is out.";
			// A new user plays a game and leaves it: home asks to read the critical news, which opens news.
			string output = run.Play(GameRun.Lines(GameRun.SignUp, "show home/News Button",
				"click home/Buttons Over 13/btnSingle", "wait 3", "click overlay/groupPopup/groupButtons/btnNo", "wait 2",
				"click overlay/btnNext", "wait 2", "click overlay/groupPopup/groupButtons/btnOk", "wait 3", "click overlay/btnNext", "wait 6",
				"click game/Footer/btnMore", "wait 1", "click game/Settings/Container/btnQuit", "wait 1", "click overlay/groupPopup/groupButtons/btnOk",
				"until popup: popup_unreadNewsReadNow", "wait 0.5", "click overlay/groupPopup/groupButtons/btnOk", "wait 2", "show news", "click overlay/btnBack", "wait 3"));
			string restart = run.Play("wait 8", "show home/News Button");

			Assert.Contains("text home/News Button/iconNewItems/txt: 2", output);
			// The search starts at the first "screen: game", so the popup has to come after
			// leaving a game, not on the first visit home. If the game screen never showed,
			// IndexOf gives -1 and Substring throws, which fails the test.
			Assert.Contains("popup: popup_unreadNewsReadNow", output.Substring(output.IndexOf("screen: game")));
			Assert.Contains("text news/txtNews: Server move | The server moves on Monday night. | New map | A map of Europe is out.", output);
			// The server marked the posts read: after a restart there is no badge.
			Assert.Contains("screen: home", restart);
			Assert.DoesNotContain("text home/News Button/iconNewItems", restart);
		}
	}

	[Fact]
	public void WithNoNewsTheNewsScreenSaysSo()
	{
		using (GameRun run = new GameRun())
		{
			string output = run.Play(GameRun.Lines(GameRun.SignUp, "click home/News Button", "wait 2", "show news"));

			Assert.Contains("text news/txtNews: There is no news.", output);
		}
	}

	[Fact]
	public void ALinkOpensOnlyWhenConfirmedAndThePrivacyLinkMailsSupport()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);

			// The first link is confirmed with btnOk and the second declined with btnNo. The
			// asserts below expect only the confirmed one to be opened.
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
			// The two colon-separated parts come back in the sign-in line as the name with the
			// number in brackets.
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
