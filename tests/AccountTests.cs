/*
 * Drives the game through scripted input lines (waits, clicks, typing and "show") with
 * GameRun.Play, then checks two things: the text log that the run returns, and the records that
 * the hosted server store keeps for each user. Players other than the one at the device are made
 * with OtherPlayer and act through direct server calls before the run, so the game finds friend
 * requests, invites, ranks and statistics already waiting. Each test disposes of its own GameRun
 * through a using block. The added-password test opens a second run on the first one's server, so
 * that it acts as another device against the same store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static GameRun;

/// <summary>
/// The account, home and social features, each run from the start as a user types it, against the
/// server stand-in that the test hosts; other players act on that server straight away.
/// </summary>
public class AccountTests
{
	/// <summary>
	/// Scene path prefixes that the click, type and show lines build on; each ends in a slash, so a
	/// child's name can be appended straight after it.
	/// </summary>
	const string Sections = "settings/scrollRect/scrollContent/";
	const string Password = "settings/moduleChangePassword/Container/";
	const string Redeem = "settings/Redeem Code Module/Container/";
	const string Login = "createProfile/moduleLogin/Container/";
	const string FriendsPopup = "overlay/groupPopup/contentFriends/";

	/// <summary>The texts a "show" line printed, in the order of the scene, without their paths.</summary>
	static List<string> Shown(string output, string path)
	{
		// Keeps log lines "text <path>: value" whose path starts with the given prefix, and
		// returns what follows the first ": ", trimmed. The match is only a prefix, so
		// "home/Profile Button" takes in every text below it; "text home/Profile
		// Button/panelInfo/txtName: Fiona" gives "Fiona".
		return output.Split('\n').Where(l => l.StartsWith("text " + path, StringComparison.Ordinal)).Select(l => l.Substring(l.IndexOf(": ", StringComparison.Ordinal) + 2).Trim()).ToList();
	}

	static User Only(GameRun run)
	{
		// Single throws unless the store holds exactly one user, so each use also asserts that the
		// flow made no second account.
		return run.server.store.users.Values.Single();
	}

	[Fact]
	public void FacebookSignInMakesAnAccountNamedAfterTheFacebookUser()
	{
		using (GameRun run = new GameRun())
		{
			// The asserts below expect the part before the colon as the user's facebookId and the
			// part after it as the name shown at home.
			run.settings["GAME_FACEBOOK_ACCOUNT"] = "3001:Fiona";
			// Age 20 takes the Over13 branch. Unlike the under-13 run in the next test, this path
			// has no createProfileName step; the avatar is chosen right after the Facebook click.
			string output = run.Play("wait 6", "type age/ageScroller 20", "click age/btnOk", "wait 2",
				"click createProfile/Over13/btnConnectFacebook", "wait 3",
				"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
				"click overlay/btnNext", "wait 3", "click overlay/btnNext", "wait 5", "show home/Profile Button/panelInfo/txtName");

			Assert.Contains("screen: createProfileAvatar", output);
			Assert.Contains("screen: home", output);
			Assert.Equal(new[] { "Fiona" }, Shown(output, "home/Profile Button"));
			Assert.Equal("3001", Only(run).facebookId);
		}
	}

	[Fact]
	public void SocialSignInWithNoAccountFailsAndUnder13sGetNoSocialSignInNorPushPrompt()
	{
		using (GameRun run = new GameRun())
		{
			// No social account is configured here, so the asserts expect the unhandled-error
			// popup, no avatar screen and an empty user store.
			string output = run.Play("wait 6", "type age/ageScroller 20", "click age/btnOk", "wait 2",
				"click createProfile/Over13/btnConnectGoogle", "wait 3");

			Assert.Contains("popup: error_unhandled", output);
			Assert.DoesNotContain("screen: createProfileAvatar", output);
			Assert.Empty(run.server.store.users);
		}
		// A second, fresh run at age 10. The Over13 Facebook button is still clicked, yet the
		// asserts expect no Facebook sign-in, an empty facebookId and a restricted user, and no
		// notifications screen or Android dialog, while the welcome-tokens screen still shows.
		using (GameRun run = new GameRun())
		{
			run.settings["GAME_FACEBOOK_ACCOUNT"] = "3002:Kid";
			string output = run.Play("wait 6", "type age/ageScroller 10", "click age/btnOk", "wait 2",
				"click createProfile/Over13/btnConnectFacebook", "wait 2", "click createProfile/Under13/btnSignUp", "wait 3",
				"click createProfileName/btnRandomise", "wait 2", "click createProfileName/NameBtnContainer/btnName1", "wait 1", "click overlay/btnNext", "wait 4",
				"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
				"click overlay/btnNext", "wait 4");

			Assert.DoesNotContain("Facebook: signed in", output);
			Assert.Contains("screen: welcomeTokens", output);
			Assert.DoesNotContain("screen: welcomeNotifications", output);
			Assert.DoesNotContain("AndroidDialog", output);
			Assert.Contains("screen: home", output);
			Assert.True(Only(run).restricted);
			Assert.Equal(string.Empty, Only(run).facebookId);
		}
	}

	[Fact]
	public void HomeShowsTheFriendRequestsOfTheServerAndItsButtonsOpenTheirScreens()
	{
		using (GameRun run = new GameRun())
		{
			// The player given a password is the one later logged in at the device through LogIn;
			// the other player only acts on the server through Call.
			OtherPlayer me = new OtherPlayer(run.server, 20, "pw");
			OtherPlayer friend = new OtherPlayer(run.server, 30);
			// Asks for me by name, passing 0 as the id.
			friend.Call("friendsAdd", "friendId", 0L, "friendName", me.name);

			// Lines joins the login input with the steps that follow. Each home button is opened
			// and then closed with Back, so the next click starts from home again.
			string output = run.Play(Lines(me.LogIn("pw"),
				"click home/Settings Button", "wait 2", "click overlay/btnBack", "wait 2",
				"click home/Profile Button", "wait 2", "click overlay/btnBack", "wait 2",
				"click home/Leaderboard Button", "wait 2", "click overlay/btnBack", "wait 2",
				"click home/Credits Button", "wait 2"));

			// Matches the exact log line of the friend-request list, spacing included, so any
			// change to that log text breaks this assert.
			Assert.Contains("friendRequests[i].Init( userID: " + friend.id + " , displayName: " + friend.name, output);
			Assert.Contains("popup: popup_friendRequest", output);
			foreach (string screen in new[] { "settings", "profile", "leaderboard", "credits" }) Assert.Contains("screen: " + screen, output);
		}
	}

	[Fact]
	public void FriendRequestsAreAcceptedOrBlockedAndAGameInviteDeclinedFromTheirMessages()
	{
		using (GameRun run = new GameRun())
		{
			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			User me = run.server.store.users[player.id];
			OtherPlayer accepted = new OtherPlayer(run.server, 30);
			OtherPlayer blocked = new OtherPlayer(run.server, 30);
			OtherPlayer host = new OtherPlayer(run.server, 30);
			// Three messages now wait for me: two friend requests, and an invite to the game that
			// host creates.
			accepted.Call("friendsAdd", "friendId", me.id);
			blocked.Call("friendsAdd", "friendId", me.id);
			host.Call("gameCreate", "key", "invited-game", "map", 1L, "type", 3L, "mode", 0L, "cardLevel", 0L, "AILevel", 0L, "timer", 0L);
			host.Call("gameInvite", "userId", me.id);
			// asked has no link to me yet; at the end of the script it is sent a request by typing
			// its name.
			OtherPlayer asked = new OtherPlayer(run.server, 30);

			// The messages open in turn once home is shown; each closes by itself after six seconds.
			string output = run.Play(Lines(player.LogIn("pw"), "click " + FriendsPopup + "btnOk", "wait 1", "click " + FriendsPopup + "btnNo", "wait 1",
				"click " + FriendsPopup + "btnNo", "wait 2",
				"click home/Buttons Over 13/btnFriends", "wait 3", "click multiplayerGames/btnFriends", "wait 1",
				"click multiplayerGames/moduleFriendsManager/scrollPanel/Content/AddFriendsCard/btnAdd", "wait 1",
				"type multiplayerGames/moduleAddFriends/ContainerUnder13/inputField " + asked.name, "wait 2"));

			// Ok on the first request makes a friend and No on the second blocks it; the last No
			// declines the game invite, which leaves both incoming lists empty.
			Assert.Contains(accepted.id, me.friends);
			Assert.Contains(blocked.id, me.blocked);
			Assert.Empty(me.requestsIn);
			Assert.Empty(me.invites);
			Assert.Contains("Game Notification", output);
			// Typing the name into the add-friends field sends a request, which shows up as my id
			// among asked's incoming requests.
			Assert.Contains(me.id, run.server.store.users[asked.id].requestsIn);
		}
	}

	[Fact]
	public void SettingsChangeThePasswordThatLogsBackInAfterLogoutAndSaveTheRequestAndPushChoices()
	{
		using (GameRun run = new GameRun())
		{
			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			User me = run.server.store.users[player.id];

			// The script runs in order: a refused redeem code, a change with a wrong old password,
			// one whose confirmation differs, that confirmation corrected, the request and push
			// setting clicks, then logout and login, first with the old password and then with the
			// new one.
			string output = run.Play(Lines(player.LogIn("pw"), "click home/Settings Button", "wait 3",
				"click " + Sections + "sectionRedeemCode/Redeem Code Button", "wait 1",
				"type " + Redeem + "Code Field FREEGAME", "click " + Redeem + "Confirm Button", "wait 2", "click " + Redeem + "Close Button", "wait 1",
				"click " + Sections + "sectionPassword/btnPassword/button", "wait 1",
				"type " + Password + "inputOldPass nope", "type " + Password + "inputNewPass secret1", "type " + Password + "inputConfirmPass secret1",
				"click " + Password + "btnConfirm", "wait 3",
				"type " + Password + "inputOldPass pw", "type " + Password + "inputNewPass secret1", "type " + Password + "inputConfirmPass secret2",
				"click " + Password + "btnConfirm", "wait 4", "type " + Password + "inputConfirmPass secret1", "click " + Password + "btnConfirm", "wait 3",
				"click " + Sections + "sectionRequestsOver13/gameContainer/gameArea/btnNext",
				"click " + Sections + "sectionPushNotifications/togglePush",
				"click overlay/btnBack", "wait 3",
				"click home/Settings Button", "wait 3", "click " + Sections + "sectionLogout/btnLogout", "wait 3",
				"type age/ageScroller 20", "click age/btnOk", "wait 2", "click createProfile/Over13/btnLogin", "wait 1",
				"type " + Login + "inputName " + player.name, "type " + Login + "inputPass pw", "click " + Login + "btnConfirm", "wait 2",
				"type " + Login + "inputPass secret1", "click " + Login + "btnConfirm", "wait 4"));

			// Each outcome has its own popup key. The keys differ in capitalisation and are
			// matched exactly.
			Assert.Contains("popup: ui_settings_redeemCodeError", output);
			Assert.Contains("popup: Ui_settings_oldPasswordError", output);
			Assert.Contains("popup: Ui_settings_passwordConfirmError", output);
			Assert.Contains("popup: Ui_settings_passwordChanged", output);
			Assert.Equal("secret1", me.password);
			// Both values of 2 come from the btnNext and togglePush clicks; the test does not
			// check what they were before those clicks.
			Assert.Equal(2, me.gameRequests);
			Assert.Equal(2, me.pushNotifications);
			Assert.Contains("screen: age", output);
			Assert.Contains("popup: popup_loginIncorrect", output);
			// Only the last screen line counts: after the old password is refused, the login with
			// the new one must still end at home.
			Assert.EndsWith("screen: home", output.Split('\n').Last(l => l.StartsWith("screen: ", StringComparison.Ordinal)).Trim());
		}
	}

	[Fact]
	public void APasswordAddedWithItsTwoFieldsLogsInOnAnotherDevice()
	{
		const string AddPassword = "settings/moduleAddPassword/Container/";
		using (GameRun run = new GameRun())
		using (GameRun other = new GameRun(run.server))
		{
			// After this sign-up the settings show the add-password module, which has only the new
			// and confirm fields.
			string output = run.Play(Lines(GameRun.SignUp, "click home/Settings Button", "wait 3",
				"click " + Sections + "sectionPassword/btnPassword/button", "wait 1",
				"type " + AddPassword + "inputNewPass secret1", "type " + AddPassword + "inputConfirmPass secret1", "click " + AddPassword + "btnConfirm", "wait 3"));
			// The name to log in with is read from the server's record, since the script never
			// chose one.
			string name = ServerStore.DisplayName(Only(run));

			// other runs against run's server, so it logs in as a second device against the same
			// store.
			string login = other.Play("wait 4", "type age/ageScroller 20", "click age/btnOk", "wait 2", "click createProfile/Over13/btnLogin", "wait 1",
				"type " + Login + "inputName " + name, "type " + Login + "inputPass secret1", "click " + Login + "btnConfirm", "wait 4");

			Assert.Contains("popup: Ui_settings_passwordChanged", output);
			Assert.Equal("secret1", Only(run).password);
			Assert.Contains("screen: home", login);
			// Logging in on the other device must not add a second user.
			Assert.Single(run.server.store.users);
		}
	}

	[Fact]
	public void AFriendRemovedFromItsCardIsGoneFromBothPlayersLists()
	{
		using (GameRun run = new GameRun())
		{
			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			OtherPlayer friend = new OtherPlayer(run.server, 30);
			friend.Call("friendsAdd", "friendId", player.id);
			player.Call("friendsAdd", "friendId", friend.id);
			// Checking the friendship before the run makes the later DoesNotContain asserts prove
			// that it was removed.
			Assert.Contains(friend.id, run.server.store.users[player.id].friends);

			// The first popup after opening friends is answered No and then Ok. btnAux on the
			// friend card opens the block-friend confirmation, answered No; the asserts only check
			// that each friends list lost the other player.
			string output = run.Play(Lines(player.LogIn("pw"), "click home/Buttons Over 13/btnFriends", "wait 3",
				"click overlay/groupPopup/groupButtons/btnNo", "wait 1", "click overlay/groupPopup/groupButtons/btnOk", "wait 2",
				"click multiplayerGames/btnFriends", "wait 2", "click multiplayerGames/moduleFriendsManager/scrollPanel/Content/FriendCard(Clone)/btnAux", "wait 1",
				"click overlay/groupPopup/groupButtons/btnNo", "wait 3"));

			Assert.Contains("popup: popup_confirmBlockFriend", output);
			Assert.DoesNotContain(friend.id, run.server.store.users[player.id].friends);
			Assert.DoesNotContain(player.id, run.server.store.users[friend.id].friends);
		}
	}

	[Fact]
	public void ASocialOnlyUserStepsThroughTheNameSourcesAndAddsAName()
	{
		using (GameRun run = new GameRun())
		{
			// A Google-only account with the name Gus, so the settings name section has sources to
			// step through.
			run.settings["GAME_GOOGLE_ACCOUNT"] = "g3003:Gus";
			run.Play("wait 6", "type age/ageScroller 20", "click age/btnOk", "wait 2",
				"click createProfile/Over13/btnConnectGoogle", "wait 3",
				"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
				"click overlay/btnNext", "wait 3", "click overlay/btnNext", "wait 5");
			string names = Sections + "sectionUserName/nameContainer/nameArea/";

			// From the first source the script goes Next twice and then Previous three times, one
			// step past where it began. The asserts expect the text to read Gus and no
			// StackOverflow text in the log.
			string output = run.Play("wait 9", "click home/Settings Button", "wait 3",
				"click " + names + "btnNext", "click " + names + "btnNext", "click " + names + "btnPrevious",
				"click " + names + "btnPrevious", "click " + names + "btnPrevious", "show " + names + "text",
				"click " + Sections + "sectionRiskName/btnSetName/button", "wait 3",
				"click createProfileName/btnRandomise", "wait 2", "click createProfileName/NameBtnContainer/btnName1", "wait 1", "click overlay/btnNext", "wait 4");

			Assert.DoesNotContain("StackOverflow", output);
			Assert.Equal(new[] { "Gus" }, Shown(output, names));
			Assert.Contains("screen: createProfileName", output);
			Assert.True(Only(run).hasName);
			Assert.Equal("Gus", run.server.store.users.Values.Single().googleName);
			Assert.Contains("popup: Ui_settings_RiskNameCreated", output);
		}
	}

	[Fact]
	public void TheProfileShowsTheStatisticsAndRankTheServerKeeps()
	{
		using (GameRun run = new GameRun())
		{
			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			User me = run.server.store.users[player.id];
			me.rank = 800;
			// stats[0] holds 5 games completed with 3 won, and stats[3] holds 4 games completed
			// with 1 won.
			me.stats[0].gamesCompleted = 5;
			me.stats[0].gamesWon = 3;
			me.stats[3].gamesCompleted = 4;
			me.stats[3].gamesWon = 1;

			string output = run.Play(Lines(player.LogIn("pw"), "click home/Profile Button", "wait 3", "show profile/scrollRect/scrollContent"));
			string shown = "profile/scrollRect/scrollContent/";

			Assert.Contains("screen: profile", output);
			// 9 is 5 + 4. Single-player shows 3 won and 2 lost (5 - 3), online 1 won and 3 lost (4
			// - 1), read in scene order; so stats[0] is read as single-player and stats[3] as
			// online.
			Assert.Equal(new[] { "9" }, Shown(output, shown + "sectionPlayCounts/Left"));
			Assert.Equal(new[] { "3", "2" }, Shown(output, shown + "sectionWinRateSingle"));
			Assert.Equal(new[] { "1", "3" }, Shown(output, shown + "sectionWinRateOnline"));
			// Single-player wins are also saved in the string preferences.
			Assert.Equal("3", run.Prefs("string").GetProperty("stats_winsSingleplayer").GetString());
			// Rank 800 must give a class other than the starting one.
			Assert.NotEqual("Newcomer", Shown(output, shown + "sectionProfile/ContainerRank/txtClass").Single());
		}
	}

	[Fact]
	public void TheLeaderboardListsTheServersAdultsInRankOrder()
	{
		using (GameRun run = new GameRun())
		{
			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			User me = run.server.store.users[player.id];
			OtherPlayer first = new OtherPlayer(run.server, 30);
			OtherPlayer third = new OtherPlayer(run.server, 40);
			OtherPlayer child = new OtherPlayer(run.server, 10);
			run.server.store.users[first.id].rank = 900;
			me.rank = 300;
			run.server.store.users[third.id].rank = 50;
			// The adults' ranks are 900, 300 and 50; the child has the highest rank of all yet
			// must not appear in the list.
			run.server.store.users[child.id].rank = 5000;

			string output = run.Play(Lines(player.LogIn("pw"), "click home/Leaderboard Button", "wait 3",
				"show leaderboard/scrollPanel/Mask/Content", "show leaderboard/PlayerLeaderboardCard/txtRank"));

			// Takes only the txtName texts inside the list, so the other texts on each card are
			// skipped.
			List<string> names = output.Split('\n').Where(l => l.StartsWith("text leaderboard/scrollPanel/Mask/Content/", StringComparison.Ordinal) && l.Contains("/txtName: ")).Select(l => l.Substring(l.IndexOf(": ", StringComparison.Ordinal) + 2).Trim()).ToList();
			// My own entry shows riskName, not name.
			Assert.Equal(new[] { first.name, me.riskName, third.name }, names);
			// My rank is 2, second of the three adults.
			Assert.Equal(new[] { "2" }, Shown(output, "leaderboard/PlayerLeaderboardCard"));
		}
	}

	[Fact]
	public void ThePushTokenReachesTheServerAndARefilledTokenSchedulesTheNextNotice()
	{
		using (GameRun run = new GameRun())
		{
			string signUp = run.Play(GameRun.SignUp);
			User me = Only(run);
			Assert.Contains("Processing startup notification", signUp);
			// Sign-up has to register a push token that starts with "reg-".
			Assert.StartsWith("reg-", me.pushToken);
			me.tokens = 3;
			// With refillFrom set TokenGenerationPeriod - 4 seconds in the past, the refill falls
			// due 4 seconds from now, inside the 9-second wait.
			me.refillFrom = ServerStore.Now() - ServerStore.TokenGenerationPeriod + 4;

			string output = run.Play("wait 9", "click tokensRestored/btnOk", "wait 3");

			Assert.Contains("screen: tokensRestored", output);
			// After the restore, notice 1001 is scheduled for the next refill.
			Assert.Contains("Local notification 1001 scheduled", output);
			Assert.EndsWith("screen: home", output.Split('\n').Last(l => l.StartsWith("screen: ", StringComparison.Ordinal)).Trim());
		}
	}

	[Fact]
	public void AnOldVersionMustUpdateAndMaintenanceStopsOnlinePlay()
	{
		using (GameRun run = new GameRun())
		{
			// With this minimum version the start shows updateRequired and never the age screen.
			// The setting is removed straight after, so the rest of the test starts normally.
			run.server.store.settings["GAME_SERVER_MIN_VERSION"] = "2.0";
			string output = run.Play("wait 6", "click updateRequired/btnOk", "wait 2", "click overlay/btnBack", "wait 2");
			run.server.store.settings.Remove("GAME_SERVER_MIN_VERSION");

			Assert.Contains("screen: updateRequired", output);
			Assert.DoesNotContain("screen: age", output);

			OtherPlayer player = new OtherPlayer(run.server, 20, "pw");
			run.Play(player.LogIn("pw"));
			// Maintenance is set only after login. The next start shows the maintenance-duration
			// popup yet still reaches home, and the friends button then opens no multiplayer
			// screen and reports no missing object.
			run.server.store.settings["GAME_SERVER_MAINTENANCE"] = "5400";
			// The next start asks about notifications first (this device has not asked yet).
			output = run.Play("wait 5", "click overlay/groupPopup/groupButtons/btnOk", "wait 1", "click overlay/btnNext", "wait 3",
				"click overlay/groupPopup/groupButtons/btnOk", "wait 1", "click home/Buttons Over 13/btnFriends", "wait 2");

			Assert.Contains("popup: error_serverMaintenanceDuration", output);
			Assert.Contains("screen: home", output);
			Assert.DoesNotContain("no object at", output);
			Assert.DoesNotContain("screen: multiplayerGames", output);
		}
	}
}
