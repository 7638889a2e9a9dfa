/*
 * Drives the game through lines of scripted input and checks the store's flows from two things:
 * the console output that Play returns, and the users that the server keeps. Purchases in most
 * tests come back as "User canceled", so the tests check that nothing is unlocked and no purchase
 * is recorded. The last test runs the game in this process through Host, because only there can
 * SetPaidForTest make a purchase succeed. That test changes environment variables, the console and
 * PlayerPrefs, and its finally block restores each of them for the next test in the collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The store, its ways in, tokens and auto offers, against the billing stand-in that answers
/// unpaid.
/// </summary>
[Collection(TestSetup.InProcess)]
public class StoreTests
{
	static int Count(string output, string line)
	{
		// Counts whole lines only, with an optional \r for CRLF output: "screen: store" shown
		// twice gives 2, and a line like "screen: storeX" is not counted.
		return Regex.Matches(output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count;
	}

	[Fact]
	public void AnAttemptedPurchaseLeavesEverythingLocked()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);

			string output = run.Play("wait 8", "click home/Shop Button", "wait 3", "click store/moduleMapViewer/Map", "wait 2",
				"click overlay/btnBack", "wait 3", "click home/Buttons Over 13/btnOnline", "wait 3");

			Assert.Contains("Billing: purchase premium: User canceled", output);
			Assert.DoesNotContain("IS PREMIUM? True", output);
			// Play with strangers is still locked: its button leads to the store again.
			Assert.Equal(2, Count(output, "screen: store"));
			// The server recorded no purchase, so a canceled purchase is never credited.
			Assert.Empty(run.server.store.users.Values.Single().purchases);
		}
	}

	[Fact]
	public void WithNoTokensLeftEveryWayIntoTheStoreOpensIt()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);
			// Tokens are set to zero on the server after sign-up, so the replay below starts with
			// none left.
			run.server.store.users.Values.Single().tokens = 0;

			string output = run.Play("wait 8",
				"click home/Premium Ad/premiumMessage", "wait 3", "click overlay/btnBack", "wait 3",
				"click overlay/groupTokens", "wait 3", "click overlay/btnBack", "wait 3",
				"click home/Buttons Over 13/btnSingle", "wait 3", "click overlay/groupPopup/groupButtons/btnNo", "wait 1",
				"click settingsMap/moduleMapViewer/btnDown", "wait 2", "click settingsMap/moduleMapViewer/Map(Clone)", "wait 3",
				"click store/moduleMapViewer/Map", "wait 2", "click overlay/btnBack", "wait 3",
				"click overlay/btnNext", "wait 2", "click overlay/groupPopup/groupButtons/btnOk", "wait 3");

			Assert.Contains("popup: popup_tokensOutOfTokens", output);
			// Four store screens are expected, one for each way in the replay takes: the premium
			// ad, the token counter, the locked map, and the OK on the out-of-tokens popup.
			Assert.Equal(4, Count(output, "screen: store"));
			Assert.Contains("Billing: purchase pack_france: User canceled", output);
		}
	}

	[Fact]
	public void AGameStartSpendsATokenAndItsRefillShowsTokensRestored()
	{
		using (GameRun run = new GameRun())
		{
			Assert.Contains("screen: welcomeTokens", run.Play(GameRun.SignUp));

			string game = run.Play("wait 8", "click home/Buttons Over 13/btnSingle", "wait 3", "click overlay/groupPopup/groupButtons/btnNo", "wait 1",
				"click overlay/btnNext", "wait 2", "click overlay/groupPopup/groupButtons/btnOk", "wait 3", "click overlay/btnNext", "wait 8");

			Assert.Contains("popup: popup_tokensCreateOk", game);
			Assert.Contains("screen: game", game);
			Assert.Contains("Local notification 1001 scheduled in", game);
			User user = run.server.store.users.Values.Single();
			// Starting the single-player game spends exactly one of the MaxTokens the new user
			// holds.
			Assert.Equal(ServerStore.MaxTokens - 1, user.tokens);

			// Nearly an hour later: the next token comes ten seconds after the game restarts.
			// The premium ad (after the first game started) hides the counter until it is closed.
			user.refillFrom -= ServerStore.TokenGenerationPeriod - 10;
			// refillFrom was moved back by TokenGenerationPeriod minus 10 seconds, so the next
			// token is due about 10 seconds in; the two waits of 8 seconds cover that before
			// tokensRestored is clicked.
			string refill = run.Play("wait 8", "click home/Premium Ad/premiumMessage/bkg/btnClose", "wait 8", "click tokensRestored/btnOk", "wait 3");

			Assert.Contains("Token recharged", refill);
			// Its OK leaves it for home.
			Assert.Contains("screen: tokensRestored", refill);
			// Home is searched for only after the first tokensRestored screen, so an earlier home
			// screen cannot satisfy this check.
			Assert.Contains("screen: home", refill.Substring(refill.IndexOf("screen: tokensRestored")));
		}
	}

	[Fact]
	public void AnAutoOfferAfterThreeGamesLeadsToTheSameUnpaidPurchase()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(GameRun.SignUp);
			// Three completed games are set on the server, which the test name ties to showing the
			// auto offer.
			run.server.store.users.Values.Single().stats[0].gamesCompleted = 3;

			string output = run.Play("wait 8", "click home/Shop Button", "wait 3", "click overlay/btnBack", "wait 3",
				"click home/Auto Offer Popup/Container/Premium Button", "wait 2",
				"click home/Auto Offer Footer/Buy Button", "wait 2",
				"click home/Shop Button", "wait 3",
				"click store/moduleMapViewer/Map(Clone)/MapContainer/flipContainer/mobilePremiumContainer/Auto Offer/Buy Button", "wait 2");

			// One canceled purchase for each of the three offer buttons clicked: the popup, the
			// footer and the offer on the store's map.
			Assert.Equal(3, Count(output, "Billing: purchase premium_offer_20: User canceled"));
			Assert.Empty(run.server.store.users.Values.Single().purchases);
		}
	}

	[Fact]
	public void WithoutTheBillingServiceTheShopShowsTheStoreUnavailable()
	{
		using (GameRun run = new GameRun())
		{
			run.settings["GAME_BILLING_UNAVAILABLE"] = "1";
			run.Play(GameRun.SignUp);

			string output = run.Play("wait 8", "click home/Shop Button", "wait 2");

			Assert.Contains("AndroidMessage: Store unavailable", output);
			Assert.DoesNotContain("screen: store", output);
		}
	}

	[Fact]
	public void AChildNeverReachesTheStore()
	{
		using (GameRun run = new GameRun())
		{
			// An age of 10 leads to the Under13 sign-up, and the last click tries the Shop Button
			// from home.
			string output = run.Play("wait 6", "type age/ageScroller 10", "click age/btnOk", "wait 3",
				"click createProfile/Under13/btnSignUp", "wait 3",
				"click createProfileName/btnRandomise", "wait 2", "click createProfileName/NameBtnContainer/btnName1", "wait 1", "click overlay/btnNext", "wait 4",
				"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
				"click overlay/btnNext", "wait 5",
				"click overlay/groupTokens", "wait 2", "click home/Shop Button", "wait 2");

			Assert.Contains("screen: home", output);
			Assert.DoesNotContain("screen: store", output);
		}
	}

	/// <summary>
	/// Only a test's own call makes the billing stand-in answer paid, and that call must be made in
	/// the game's process: so the game runs here, in the test, from the start's own scene (the
	/// example's Host), driven by the same input lines.
	/// </summary>
	[Fact]
	public void ATestOnlyPaidPurchaseUnlocksPremium()
	{
		GameServerStandIn server = new GameServerStandIn();
		server.Start(0);
		// A unique data folder keeps this game's PlayerPrefs file apart from the shared
		// TestSetup.DataDir.
		string dataDir = Path.Combine(Path.GetTempPath(), "game-paid-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// Both variables are set before PlayerPrefs is cleared and Host is built, so the game
		// reads the new folder and server URL.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		ForgetPlayerPrefs();
		Console.SetOut(output);
		Host host = new Host();
		try
		{
			host.BuildScene();
			foreach (string line in GameRun.SignUp) host.Execute(line);
			// Paid answers are switched on only after sign-up, just before the shop is opened.
			AndroidInAppPurchaseManager.SetPaidForTest(true);
			foreach (string line in new string[] { "click home/Shop Button", "wait 3", "click store/moduleMapViewer/Map", "wait 3", "click overlay/btnBack", "wait 3" }) host.Execute(line);

			Assert.Contains("Billing: purchase premium: Purchase successful", output.ToString());
			// Exactly one purchase, premium, was recorded on the server.
			Assert.Equal(new string[] { "premium" }, server.store.users.Values.Single().purchases.Keys);
			Assert.True(Settings.isPremium);
			Assert.True(Settings.canPlayStrangers);
			Assert.Contains("IS PREMIUM? True", output.ToString());
			Assert.Equal(TokensState.Unlimited, Settings.tokensState);
			Assert.True(host.uiRoot.Find("overlay/groupTokens/icon/infinity").GetComponent<Image>().enabled);
		}
		finally
		{
			// Paid answers are turned off first, so later in-process tests get canceled purchases
			// again even when an assertion above failed.
			AndroidInAppPurchaseManager.SetPaidForTest(false);
			host.Execute("quit");
			Console.SetOut(console);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", TestSetup.DataDir);
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
			// Clearing the cache again makes the next test load PlayerPrefs from the restored
			// shared folder.
			ForgetPlayerPrefs();
			server.Stop();
			Directory.Delete(dataDir, true);
		}
	}

	/// <summary>PlayerPrefs reads its file again at next use (the data folder has changed).</summary>
	static void ForgetPlayerPrefs()
	{
		typeof(PlayerPrefs).GetField("s_Values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}
}
