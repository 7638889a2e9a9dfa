using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// The help centre pages, in English. HelpCenterScreen cuts a page at each "&lt;split&gt;" and
	/// wires its links by their order in the page, so each page keeps its links in the first piece.
	/// </summary>
	public class SheetHelp : Sheet<Help> {
		public Help ui_help_contact;
		public Help ui_help_privacyPolicy;
		public Help ui_help_terms;
		public Help ui_help_troubleshooting;
		public Help ui_help_troubleshooting_chromecast;

		List<Help> rows;

		public override void Init() {
			rows = new List<Help>();

			ui_help_contact = Row("ui_help_contact", "<b>Contact</b>\n\nQuestions, problems or ideas? <link=\"contact\"><style=Link>Open a support request</style></link> and we will get back to you.");
			ui_help_privacyPolicy = Row("ui_help_privacyPolicy", "<b>Privacy</b>\n\nThe game keeps only what it needs to work: your player name, your avatar, your settings and your game results. In online games your moves go to the game server and to the other players of that game.\n\nTo ask what is kept about you, or to have it deleted, <link=\"privacy\"><style=Link>send us an email</style></link>.<split><b>Younger players</b>\n\nPlayers under 13 cannot buy items, join games with strangers or appear on the leaderboard.");
			ui_help_terms = Row("ui_help_terms", "<b>Terms of Use</b>\n\nBy playing you accept these terms and our <link=\"privacy\"><style=Link>privacy notice</style></link>.\n\nPlay fair: do not cheat, do not harass other players and choose a name that offends nobody. Accounts that break these rules may be closed.<split><b>Purchases</b>\n\nItems bought in the store belong to the account that bought them. Tokens and offers have no cash value.");
			// The cast part follows the general part directly; its two links are link 0 and link 1 of the page.
			ui_help_troubleshooting = Row("ui_help_troubleshooting", "<b>Troubleshooting</b>\n\n<b>The game does not start or closes</b>\nRestart your device and make sure the game is up to date.\n\n<b>I cannot play online</b>\nCheck your internet connection. Online games need a steady connection; on a weak network, try again later.\n\n<b>My progress is missing</b>\nSign in with the account you used before. A password, added in the settings, keeps your account safe.\n\n");
			ui_help_troubleshooting_chromecast = Row("ui_help_troubleshooting_chromecast", "<b>Playing on a TV</b>\nYour device and your cast device must be on the same network. If the TV does not show up, <link=\"castHelp\"><style=Link>follow these steps</style></link> to set up the cast device.\n\nStill stuck? <link=\"support\"><style=Link>Contact our support team</style></link>.");

			SetRows(row => row.id, rows.ToArray());
		}

		/// <summary>
		/// The other languages repeat the English text: DTranslation.copy has no fallback of its own.
		/// </summary>
		Help Row(string id, string en) {
			Help row = new Help(id, en, en, en, en, en);
			rows.Add(row);
			return row;
		}
	}
}
