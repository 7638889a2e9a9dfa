using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// Notification texts, in English: messages shown in a game or for a push message, filled
	/// through Vars, and the local notifications that LocalNotificationManager sorts by the
	/// "_tokens_", "_reengage2Days_", "_reengage5Days_" and "_reengage10Days_" markers in their ids.
	/// </summary>
	public class SheetNotifications : Sheet<DTranslation> {
		public DTranslation gameNotification_allianceAccepted;
		public DTranslation gameNotification_allianceBroken;
		public DTranslation gameNotification_allianceRejected;
		public DTranslation gameNotification_allianceRequested;
		public DTranslation gameNotification_attackRequested;
		public DTranslation gameNotification_cardsTraded;
		public DTranslation pushNotification_friendAccept;
		public DTranslation pushNotification_friendInvite;
		public DTranslation pushNotification_gameInvite;

		List<DTranslation> rows;

		public override void Init() {
			rows = new List<DTranslation>();

			// Messages beside a player's avatar in a game: {0} is the player's hex colour, {1} the
			// colour name.
			gameNotification_allianceAccepted = Row("gameNotification_allianceAccepted", "The {1} player accepted your alliance.");
			gameNotification_allianceBroken = Row("gameNotification_allianceBroken", "The {1} player broke your alliance.");
			gameNotification_allianceRejected = Row("gameNotification_allianceRejected", "The {1} player turned down your alliance.");
			gameNotification_allianceRequested = Row("gameNotification_allianceRequested", "The {1} player wants to form an alliance with you.");
			// {2} is the name of the player to attack and {4} that player's colour name.
			gameNotification_attackRequested = Row("gameNotification_attackRequested", "The {1} player asks you to attack {2}, the {4} player.");
			gameNotification_cardsTraded = Row("gameNotification_cardsTraded", "The {1} player traded cards for {2} extra troops.");
			// Messages beside the sender's avatar.
			pushNotification_friendAccept = Row("pushNotification_friendAccept", "Accepted your friend request.");
			pushNotification_friendInvite = Row("pushNotification_friendInvite", "Wants to be your friend.");
			pushNotification_gameInvite = Row("pushNotification_gameInvite", "Invites you to a game.");
			// Local notifications, picked at random by the marker in their id: the title line, then the
			// body; {0} is the player's name.
			Row("localNotification_tokens_1", "Tokens restored\nYour tokens are full again. Time for a game!");
			Row("localNotification_tokens_2", "Ready for battle\nYour tokens have recharged.");
			Row("localNotification_reengage2Days_1", "Your armies are waiting, {0}\nCome back for a quick game.");
			Row("localNotification_reengage5Days_1", "The map misses you, {0}\nYour rivals are gaining ground. Play a game today.");
			Row("localNotification_reengage10Days_1", "Long time no see, {0}\nA new game is only a tap away.");

			SetRows(row => row.id, rows.ToArray());
		}

		/// <summary>
		/// The other languages repeat the English text: DTranslation.copy has no fallback of its own.
		/// </summary>
		DTranslation Row(string id, string en) {
			DTranslation row = new DTranslation { id = id, en = en, de = en, fr = en, es = en, it = en };
			rows.Add(row);
			return row;
		}
	}
}
