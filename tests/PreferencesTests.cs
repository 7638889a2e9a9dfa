using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>
/// The player's preferences: the settings screen's sliders and toggles, kept on the device, and
/// the language, which follows the system's.
/// </summary>
public class PreferencesTests
{
	const string Sections = "settings/scrollRect/scrollContent/";

	[Fact]
	public void TheSettingsSurviveARestartAndTheLanguageFollowsTheSystem()
	{
		using (GameRun run = new GameRun())
		{
			run.settings["GAME_SYSTEM_LANGUAGE"] = "French";
			run.Play(GameRun.SignUp);
			run.Play("wait 8", "click home/Settings Button", "wait 2", "type " + Sections + "sectionAudio/sliderSfx 0.25",
				"click " + Sections + "sectionEndPhase/togglePhase", "click " + Sections + "sectionTurnVibration/toggleVibration",
				// Games nearby: off, on with its terms accepted, then off again.
				"click " + Sections + "sectionDiscoverGames/toggleDiscover", "click " + Sections + "sectionDiscoverGames/toggleDiscover",
				"until popup: popup_gameAutoDetectTermsConditions", "wait 0.5", "click overlay/groupPopup/groupButtons/btnOk", "wait 1",
				"click " + Sections + "sectionDiscoverGames/toggleDiscover", "click overlay/btnBack", "wait 3");

			// Entering the screen again sets the slider from the setting, which writes it back.
			string again = run.Play("wait 8", "click home/Settings Button", "wait 2", "click overlay/btnBack", "wait 3");

			Assert.Contains("screen: settings", again);
			Assert.Equal(0.25f, run.Prefs("float").GetProperty("sfxVolume").GetSingle());
			Assert.Equal(0, run.Prefs("int").GetProperty("confirmEndPhase").GetInt32());
			Assert.Equal(0, run.Prefs("int").GetProperty("turnVibration").GetInt32());
			Assert.Equal(0, run.Prefs("int").GetProperty("discoverGames").GetInt32());
			Assert.Equal((int)DTranslation.eLanguage.fr, run.Prefs("int").GetProperty("language").GetInt32());
			Assert.Equal("fr", run.server.store.users.Values.Single().language);
		}
	}
}
