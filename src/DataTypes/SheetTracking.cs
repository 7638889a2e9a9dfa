/*
 * Builds the analytics table in code: Init turns each public field into a DTracking through Hit,
 * which takes an id and a readable name, and then registers the rows with SetRows keyed by id. Hit
 * keeps no list of its own, so the registration list at the end of Init is written out by hand and
 * must be kept in step with the assignments.
 */
namespace DataTypes {
	/// <summary>
	/// Analytics hits. Each row names its screen, and its event category, action and label are the
	/// defaults for a LogEvent call that leaves them out.
	/// </summary>
	public class SheetTracking : Sheet<DTracking> {
		/// <summary>
		/// Each field is null until Init runs; the id passed to Hit is spelled as the field name,
		/// and that id, not the readable name, is the key.
		/// </summary>
		public DTracking t_Age_Gate;
		public DTracking t_BuyNowCTA;
		public DTracking t_Choose_Avatar;
		public DTracking t_Game;
		public DTracking t_Game_Over;
		public DTracking t_Game_Setup_Lobby;
		public DTracking t_Game_Setup_Map_Selection;
		public DTracking t_Game_connect;
		public DTracking t_Game_disconnect;
		public DTracking t_Game_reconnect;
		public DTracking t_Game_start;
		public DTracking t_Game_turn;
		public DTracking t_Help_Center;
		public DTracking t_Help_Center_Privacy_Policy;
		public DTracking t_Help_Center_Terms_Of_Use;
		public DTracking t_Help_Center_Troubleshooting;
		public DTracking t_Help_Center_View_Support;
		public DTracking t_IAP_purchase;
		public DTracking t_IAP_purchase_begin;
		public DTracking t_IAP_purchase_end;
		public DTracking t_Intro_Video;
		public DTracking t_Leaderboard;
		public DTracking t_Main_Menu;
		public DTracking t_Popup;
		public DTracking t_PremiumAd;
		public DTracking t_Privacy_Policy;
		public DTracking t_Push_Notifications;
		public DTracking t_RedeemCode;
		public DTracking t_Risk_Profile;
		public DTracking t_Risk_Username;
		public DTracking t_Settings;
		public DTracking t_Shop;
		public DTracking t_Sign_Up;
		public DTracking t_Spectator;
		public DTracking t_Terms_of_Use;
		public DTracking t_Tokens_Replensihed;
		public DTracking t_ToolTip;
		public DTracking t_Tutorial;
		public DTracking t_Welcome;
		public DTracking t_autoOffer;
		public DTracking t_extremeDice;

		/// <summary>
		/// Each call overwrites every field with a new DTracking; no row is reused between calls.
		/// </summary>
		public override void Init() {
			t_Age_Gate = Hit("t_Age_Gate", "Age Gate");
			// Hit("t_BuyNowCTA", "Buy Now CTA") yields id t_BuyNowCTA, screenName and
			// eventCategory both "Buy Now CTA", and empty eventAction and eventLabel.
			t_BuyNowCTA = Hit("t_BuyNowCTA", "Buy Now CTA");
			t_Choose_Avatar = Hit("t_Choose_Avatar", "Choose Avatar");
			t_Game = Hit("t_Game", "Game");
			t_Game_Over = Hit("t_Game_Over", "Game Over");
			t_Game_Setup_Lobby = Hit("t_Game_Setup_Lobby", "Game Setup Lobby");
			t_Game_Setup_Map_Selection = Hit("t_Game_Setup_Map_Selection", "Game Setup Map Selection");
			t_Game_connect = Hit("t_Game_connect", "Game connect");
			t_Game_disconnect = Hit("t_Game_disconnect", "Game disconnect");
			t_Game_reconnect = Hit("t_Game_reconnect", "Game reconnect");
			t_Game_start = Hit("t_Game_start", "Game start");
			t_Game_turn = Hit("t_Game_turn", "Game turn");
			t_Help_Center = Hit("t_Help_Center", "Help Center");
			t_Help_Center_Privacy_Policy = Hit("t_Help_Center_Privacy_Policy", "Help Center Privacy Policy");
			t_Help_Center_Terms_Of_Use = Hit("t_Help_Center_Terms_Of_Use", "Help Center Terms Of Use");
			t_Help_Center_Troubleshooting = Hit("t_Help_Center_Troubleshooting", "Help Center Troubleshooting");
			t_Help_Center_View_Support = Hit("t_Help_Center_View_Support", "Help Center View Support");
			t_IAP_purchase = Hit("t_IAP_purchase", "IAP purchase");
			t_IAP_purchase_begin = Hit("t_IAP_purchase_begin", "IAP purchase begin");
			t_IAP_purchase_end = Hit("t_IAP_purchase_end", "IAP purchase end");
			t_Intro_Video = Hit("t_Intro_Video", "Intro Video");
			t_Leaderboard = Hit("t_Leaderboard", "Leaderboard");
			t_Main_Menu = Hit("t_Main_Menu", "Main Menu");
			t_Popup = Hit("t_Popup", "Popup");
			t_PremiumAd = Hit("t_PremiumAd", "Premium Ad");
			t_Privacy_Policy = Hit("t_Privacy_Policy", "Privacy Policy");
			t_Push_Notifications = Hit("t_Push_Notifications", "Push Notifications");
			t_RedeemCode = Hit("t_RedeemCode", "Redeem Code");
			t_Risk_Profile = Hit("t_Risk_Profile", "Profile");
			t_Risk_Username = Hit("t_Risk_Username", "Username");
			t_Settings = Hit("t_Settings", "Settings");
			t_Shop = Hit("t_Shop", "Shop");
			t_Sign_Up = Hit("t_Sign_Up", "Sign Up");
			t_Spectator = Hit("t_Spectator", "Spectator");
			t_Terms_of_Use = Hit("t_Terms_of_Use", "Terms of Use");
			t_Tokens_Replensihed = Hit("t_Tokens_Replensihed", "Tokens Replenished");
			t_ToolTip = Hit("t_ToolTip", "Tool Tip");
			t_Tutorial = Hit("t_Tutorial", "Tutorial");
			t_Welcome = Hit("t_Welcome", "Welcome");
			t_autoOffer = Hit("t_autoOffer", "Auto Offer");
			t_extremeDice = Hit("t_extremeDice", "Extreme Dice");

			// Rows are passed one by one rather than from a list, so a new field needs both a Hit
			// line above and an entry here; a field assigned but left out of this list is not
			// registered under its id.
			SetRows(t => t.id,
				t_Age_Gate,
				t_BuyNowCTA,
				t_Choose_Avatar,
				t_Game,
				t_Game_Over,
				t_Game_Setup_Lobby,
				t_Game_Setup_Map_Selection,
				t_Game_connect,
				t_Game_disconnect,
				t_Game_reconnect,
				t_Game_start,
				t_Game_turn,
				t_Help_Center,
				t_Help_Center_Privacy_Policy,
				t_Help_Center_Terms_Of_Use,
				t_Help_Center_Troubleshooting,
				t_Help_Center_View_Support,
				t_IAP_purchase,
				t_IAP_purchase_begin,
				t_IAP_purchase_end,
				t_Intro_Video,
				t_Leaderboard,
				t_Main_Menu,
				t_Popup,
				t_PremiumAd,
				t_Privacy_Policy,
				t_Push_Notifications,
				t_RedeemCode,
				t_Risk_Profile,
				t_Risk_Username,
				t_Settings,
				t_Shop,
				t_Sign_Up,
				t_Spectator,
				t_Terms_of_Use,
				t_Tokens_Replensihed,
				t_ToolTip,
				t_Tutorial,
				t_Welcome,
				t_autoOffer,
				t_extremeDice);
		}

		/// <summary>
		/// Static with no side effects: it only builds and returns a row, so unlike the Row and
		/// Step helpers of the other sheets it needs no list to exist first.
		/// </summary>
		static DTracking Hit(string id, string name) {
			DTracking t = new DTracking();
			t.id = id;
			t.screenName = name;
			// The category copies the screen name, so a LogEvent call that gives no category files
			// the hit under the same text as its screen.
			t.eventCategory = name;
			// Set to string.Empty rather than left null, so these defaults are never null for any
			// row built here.
			t.eventAction = string.Empty;
			t.eventLabel = string.Empty;
			return t;
		}
	}
}
