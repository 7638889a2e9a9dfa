/*
 * Builds the fixed table of animation rows that this sheet holds. Init gives each public Ani field
 * a new Ani made from five things: the field's own name as id, two timing numbers, an array of
 * curve labels and a curve string. It then hands every field to SetRows keyed by id. Each curve
 * string is built only from the LINEAR and PULSE constants, with one segment per label joined by
 * "#", so the segment count equals the label count in every row. Rows with no labels get an empty
 * array and string.Empty. Init must finish assigning fields before SetRows runs, because SetRows
 * reads the field values at the moment of the call.
 */
namespace DataTypes {
	/// <summary>
	/// Animation timings and easing curves. Each row has the curve labels its callers ask for;
	/// curves run from 0 to 1 in a straight line, and the looping or pulsing ones go up and back.
	/// </summary>
	public class SheetAni : Sheet<Ani> {
		/// <summary>
		/// Curve segment for the one-way channels, used in most rows alone or joined to copies of
		/// itself or of PULSE. Editing this text changes the curve of every row that uses it, so a
		/// single row that needs a different curve needs its own literal or constant.
		/// </summary>
		const string LINEAR = "2,0,0,1,1,1,1,1,1";
		/// <summary>
		/// Curve segment for up-and-back channels. It is the whole curve of camSequence,
		/// camSequenceWiggle, cast_news_icon_bounce, gameEnd_Levelup_glow, nextButton and
		/// tokenBounce, and one segment of gameEnd_Levelup_pulse, gameEnd_Levelup_stars,
		/// tutorial_Arrow and waves.
		/// </summary>
		const string PULSE = "3,0,0,0,0,0.5,1,0,0,1,0,0,0";

		/// <summary>
		/// Every row is a public field, and each field stays null until Init assigns it. Each
		/// field's name is the same text as the id Init gives its row. For the four
		/// leading-underscore fields the underscore is part of the id, so any lookup by id must
		/// include it.
		/// </summary>
		public Ani _castActiveAvatarPopUp;
		public Ani _castActivePanelPopUp;
		public Ani _castInactiveAvatarPopUp;
		public Ani _castInactivePanelPopUp;
		public Ani backgroundPopin;
		/// <summary>
		/// Mixed-case names with underscores, such as BigScreen_Panel_in beside
		/// BigScreen_SideAvatars_In, are copied verbatim into ids, so their capitalisation is part
		/// of each row's key.
		/// </summary>
		public Ani BigScreen_MiddleAvatar_Anim;
		public Ani BigScreen_MiddleAvatar_In;
		public Ani BigScreen_MiddleAvatar_Out;
		public Ani BigScreen_Panel_in;
		public Ani BigScreen_Panel_out;
		public Ani BigScreen_SideAvatars_In;
		public Ani BigScreen_SideAvatars_Out;
		public Ani bouncingButtons;
		public Ani camModeAttackBattle;
		public Ani camModeAttackPlan;
		public Ani camModeInitial;
		public Ani camModeSnapZoomRelease;
		public Ani camSequence;
		public Ani camSequenceWiggle;
		public Ani cardFadeOut;
		public Ani cardPopIn;
		public Ani cardPopOut;
		public Ani cast_news_bg;
		public Ani cast_news_icon_bounce;
		public Ani cast_news_icon_in;
		public Ani cast_news_icon_out;
		public Ani cast_news_text;
		public Ani cast_popupAlert_in;
		public Ani cast_popupAlert_out;
		public Ani castActiveAvatarPopDown;
		public Ani castActiveCardGet;
		public Ani castActiveCardPopDown;
		public Ani castActiveCardPopUp;
		public Ani castActiveInfoFade;
		public Ani castActivePanelPopDown;
		public Ani castActivePercentageTranslate;
		public Ani castActiveUnitTranslate;
		public Ani castContinentLabel;
		public Ani castInactiveAvatarPopDown;
		public Ani castInactiveCardPopDown;
		public Ani castInactiveCardPopUp;
		public Ani castInactivePanelPopDown;
		public Ani castPanelShiftHorizontal;
		public Ani castPanelShiftVertical;
		public Ani castPanelShiftVerticalDown;
		public Ani castPanelShiftVerticalUp;
		public Ani castPlayerInfoNewCycle;
		public Ani castPlayerInfoOldCycle;
		public Ani countryActiveIn;
		public Ani countryActiveOut;
		/// <summary>
		/// Both the game_ and the game prefixes occur. Since ids copy field names exactly,
		/// game_playerAlertBubble and gameActionText sort and match as different spellings, not as
		/// one family.
		/// </summary>
		public Ani game_allianceFlagDrop;
		public Ani game_alliancePanelPop;
		public Ani game_playerAlertBubble;
		public Ani gameActionText;
		public Ani gameAttackCountryBleed;
		public Ani gameAttackDice;
		public Ani gameAttackTrayDiceIn;
		public Ani gameAttackTrayDiceOut;
		public Ani gameAttackTrayFiguresIn;
		public Ani gameAttackTrayFiguresOut;
		public Ani gameBattleBlitzCopyIn;
		public Ani gameBattleBlitzCopyOut;
		public Ani gameButtonsIn;
		public Ani gameButtonsOut;
		public Ani gameEnd_Levelup_glow;
		public Ani gameEnd_Levelup_pulse;
		public Ani gameEnd_Levelup_stars;
		public Ani gameEnd_text;
		public Ani homeAlerts;
		public Ani homePopin;
		public Ani homePopout;
		public Ani lobbyActivePopIn;
		public Ani lobbyActivePopOut;
		public Ani lobbyRemoveBtnPopIn;
		public Ani lobbyWaitingPopIn;
		public Ani lobbyWaitingPopOut;
		public Ani mapFlip;
		public Ani mapIndexNewCycle;
		public Ani mapIndexOldCycle;
		public Ani nameButtonMoveUp;
		public Ani nameButtonPopin;
		public Ani nameButtonPopOut;
		public Ani nameRandomiseButton;
		public Ani nextButton;
		public Ani playerTrayCardFocusIn;
		public Ani playerTrayCardFocusOut;
		public Ani popupIn;
		public Ani popupOut;
		public Ani preGameFlash;
		public Ani preGameToken;
		public Ani titleIn;
		public Ani titleOut;
		public Ani toggleTick;
		public Ani tokenBounce;
		public Ani tokenGlowPopIn;
		public Ani tokenPop;
		public Ani tokenRotate;
		public Ani tokenTextDrop;
		public Ani tooltipClose;
		public Ani tooltipOpen;
		public Ani tradeCards;
		public Ani trayClose;
		public Ani trayOpen;
		public Ani tutorial_Arrow;
		public Ani tutorial_Avatar_Hide;
		public Ani tutorial_Avatar_Move;
		public Ani tutorial_Avatar_Show;
		public Ani tutorial_Mask;
		public Ani tutorial_SpeechBubble_Hide;
		public Ani tutorial_SpeechBubble_Move;
		public Ani tutorial_SpeechBubble_Show;
		public Ani waves;

		/// <summary>
		/// Builds every row fresh on each call. Running Init again therefore replaces each field
		/// with a new Ani and passes the new set to SetRows, while any reference a caller kept
		/// still points at the old object.
		/// </summary>
		public override void Init() {
			// Arguments come in a fixed order: the field's own name as id, two timing numbers, the
			// labels, then one curve segment per label in label order. Here the three labels take
			// LINEAR three times, giving "2,0,0,1,1,1,1,1,1#2,0,0,1,1,1,1,1,1#2,0,0,1,1,1,1,1,1".
			_castActiveAvatarPopUp = new Ani("_castActiveAvatarPopUp", 0.3f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			_castActivePanelPopUp = new Ani("_castActivePanelPopUp", 0.3f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			_castInactiveAvatarPopUp = new Ani("_castInactiveAvatarPopUp", 0.3f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			// _castInactivePanelPopUp has only scaleX and scaleY, unlike the three pop-up rows
			// above it that also carry y, so its curve string has two segments, not three.
			_castInactivePanelPopUp = new Ani("_castInactivePanelPopUp", 0.3f, 0f, new string[] { "scaleX", "scaleY" }, LINEAR + "#" + LINEAR);
			backgroundPopin = new Ani("backgroundPopin", 0.3f, 0f, new string[] { "alpha", "rotation" }, LINEAR + "#" + LINEAR);
			// The label-less BigScreen rows carry timings but no curves. Their second numbers
			// (0.3, 0.2 and 0.8 for the middle avatar, then 0.35 and 0.8 for the side avatars)
			// differ from the 0 that most rows use.
			BigScreen_MiddleAvatar_Anim = new Ani("BigScreen_MiddleAvatar_Anim", 0.5f, 0.3f, new string[0], string.Empty);
			BigScreen_MiddleAvatar_In = new Ani("BigScreen_MiddleAvatar_In", 0.3f, 0.2f, new string[0], string.Empty);
			BigScreen_MiddleAvatar_Out = new Ani("BigScreen_MiddleAvatar_Out", 0.3f, 0.8f, new string[0], string.Empty);
			// BigScreen_Panel_in uses 0.4 and the labels scaleX, scaleY, y, while
			// BigScreen_Panel_out uses 0.3 with alpha and y. This in and out pair is therefore not
			// a mirror, and editing one does not match the other.
			BigScreen_Panel_in = new Ani("BigScreen_Panel_in", 0.4f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			BigScreen_Panel_out = new Ani("BigScreen_Panel_out", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			BigScreen_SideAvatars_In = new Ani("BigScreen_SideAvatars_In", 0.3f, 0.35f, new string[0], string.Empty);
			BigScreen_SideAvatars_Out = new Ani("BigScreen_SideAvatars_Out", 0.3f, 0.8f, new string[0], string.Empty);
			bouncingButtons = new Ani("bouncingButtons", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			// The four camera-mode rows share the xy and rotation labels. Only
			// camModeSnapZoomRelease adds z, so it alone of the four carries three segments.
			camModeAttackBattle = new Ani("camModeAttackBattle", 0.8f, 0f, new string[] { "xy", "rotation" }, LINEAR + "#" + LINEAR);
			camModeAttackPlan = new Ani("camModeAttackPlan", 0.6f, 0f, new string[] { "xy", "rotation" }, LINEAR + "#" + LINEAR);
			camModeInitial = new Ani("camModeInitial", 0.6f, 0f, new string[] { "xy", "rotation" }, LINEAR + "#" + LINEAR);
			camModeSnapZoomRelease = new Ani("camModeSnapZoomRelease", 0.4f, 0f, new string[] { "xy", "rotation", "z" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			// camSequence and camSequenceWiggle carry the largest first numbers in the sheet, 8
			// and 6. Other rows run from 0.2 to 1.5, apart from waves at 4.
			camSequence = new Ani("camSequence", 8f, 0f, new string[] { "height" }, PULSE);
			camSequenceWiggle = new Ani("camSequenceWiggle", 6f, 0f, new string[] { "rotation" }, PULSE);
			cardFadeOut = new Ani("cardFadeOut", 0.3f, 0f, new string[0], string.Empty);
			// cardPopIn names its rotation channel "rot", while the camera rows and tradeCards use
			// "rotation". Labels are plain strings, so each row's exact spelling has to be kept as
			// written.
			cardPopIn = new Ani("cardPopIn", 0.3f, 0.1f, new string[] { "rot", "scale", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			cardPopOut = new Ani("cardPopOut", 0.3f, 0.1f, new string[] { "scale", "translate" }, LINEAR + "#" + LINEAR);
			cast_news_bg = new Ani("cast_news_bg", 0.3f, 0f, new string[0], string.Empty);
			cast_news_icon_bounce = new Ani("cast_news_icon_bounce", 0.6f, 0f, new string[] { "scale" }, PULSE);
			cast_news_icon_in = new Ani("cast_news_icon_in", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			cast_news_icon_out = new Ani("cast_news_icon_out", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			cast_news_text = new Ani("cast_news_text", 0.4f, 0f, new string[] { "x" }, LINEAR);
			cast_popupAlert_in = new Ani("cast_popupAlert_in", 0.3f, 0f, new string[] { "scaleX", "scaleY" }, LINEAR + "#" + LINEAR);
			cast_popupAlert_out = new Ani("cast_popupAlert_out", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			castActiveAvatarPopDown = new Ani("castActiveAvatarPopDown", 0.3f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			castActiveCardGet = new Ani("castActiveCardGet", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			castActiveCardPopDown = new Ani("castActiveCardPopDown", 0.3f, 0.1f, new string[] { "rot", "scale" }, LINEAR + "#" + LINEAR);
			castActiveCardPopUp = new Ani("castActiveCardPopUp", 0.3f, 0f, new string[] { "rot", "scale" }, LINEAR + "#" + LINEAR);
			// castActiveInfoFade has three distinct labels, alpha, inY and outY, so it takes three
			// LINEAR segments even though it has only one alpha channel.
			castActiveInfoFade = new Ani("castActiveInfoFade", 0.3f, 0f, new string[] { "alpha", "inY", "outY" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			castActivePanelPopDown = new Ani("castActivePanelPopDown", 0.3f, 0.1f, new string[] { "scaleX", "y" }, LINEAR + "#" + LINEAR);
			// castActivePercentageTranslate has the same labels, curves and first number as
			// castActiveUnitTranslate. Only its second number differs: 0.2 here against 0 there.
			castActivePercentageTranslate = new Ani("castActivePercentageTranslate", 0.4f, 0.2f, new string[] { "in", "out" }, LINEAR + "#" + LINEAR);
			castActiveUnitTranslate = new Ani("castActiveUnitTranslate", 0.4f, 0f, new string[] { "in", "out" }, LINEAR + "#" + LINEAR);
			castContinentLabel = new Ani("castContinentLabel", 0.3f, 0f, new string[] { "scaleIn", "scaleOut" }, LINEAR + "#" + LINEAR);
			castInactiveAvatarPopDown = new Ani("castInactiveAvatarPopDown", 0.3f, 0.1f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			castInactiveCardPopDown = new Ani("castInactiveCardPopDown", 0.3f, 0f, new string[] { "rot", "scale" }, LINEAR + "#" + LINEAR);
			castInactiveCardPopUp = new Ani("castInactiveCardPopUp", 0.3f, 0f, new string[] { "rot", "scale" }, LINEAR + "#" + LINEAR);
			castInactivePanelPopDown = new Ani("castInactivePanelPopDown", 0.3f, 0.1f, new string[] { "scale" }, LINEAR);
			castPanelShiftHorizontal = new Ani("castPanelShiftHorizontal", 0.3f, 0f, new string[] { "x" }, LINEAR);
			// castPanelShiftVertical carries no labels or curves, while its Down and Up siblings
			// below each carry a single y label with LINEAR.
			castPanelShiftVertical = new Ani("castPanelShiftVertical", 0.3f, 0f, new string[0], string.Empty);
			castPanelShiftVerticalDown = new Ani("castPanelShiftVerticalDown", 0.3f, 0f, new string[] { "y" }, LINEAR);
			castPanelShiftVerticalUp = new Ani("castPanelShiftVerticalUp", 0.3f, 0f, new string[] { "y" }, LINEAR);
			castPlayerInfoNewCycle = new Ani("castPlayerInfoNewCycle", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			castPlayerInfoOldCycle = new Ani("castPlayerInfoOldCycle", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			// The country rows use 0.25, one of the shortest first numbers alongside the tooltip
			// rows; only toggleTick, at 0.2, is shorter.
			countryActiveIn = new Ani("countryActiveIn", 0.25f, 0f, new string[] { "scale", "up" }, LINEAR + "#" + LINEAR);
			countryActiveOut = new Ani("countryActiveOut", 0.25f, 0f, new string[] { "scale", "up" }, LINEAR + "#" + LINEAR);
			game_allianceFlagDrop = new Ani("game_allianceFlagDrop", 0.4f, 0f, new string[] { "scaleY_in", "scaleY_out" }, LINEAR + "#" + LINEAR);
			game_alliancePanelPop = new Ani("game_alliancePanelPop", 0.3f, 0f, new string[0], string.Empty);
			game_playerAlertBubble = new Ani("game_playerAlertBubble", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			gameActionText = new Ani("gameActionText", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			gameAttackCountryBleed = new Ani("gameAttackCountryBleed", 0.6f, 0f, new string[] { "scale" }, LINEAR);
			gameAttackDice = new Ani("gameAttackDice", 0.5f, 0f, new string[] { "scale", "x" }, LINEAR + "#" + LINEAR);
			gameAttackTrayDiceIn = new Ani("gameAttackTrayDiceIn", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			gameAttackTrayDiceOut = new Ani("gameAttackTrayDiceOut", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			gameAttackTrayFiguresIn = new Ani("gameAttackTrayFiguresIn", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			gameAttackTrayFiguresOut = new Ani("gameAttackTrayFiguresOut", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			gameBattleBlitzCopyIn = new Ani("gameBattleBlitzCopyIn", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			gameBattleBlitzCopyOut = new Ani("gameBattleBlitzCopyOut", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			gameButtonsIn = new Ani("gameButtonsIn", 0.3f, 0f, new string[] { "y" }, LINEAR);
			gameButtonsOut = new Ani("gameButtonsOut", 0.3f, 0f, new string[] { "y" }, LINEAR);
			gameEnd_Levelup_glow = new Ani("gameEnd_Levelup_glow", 1f, 0f, new string[] { "glow" }, PULSE);
			// This row mixes the two constants: medal takes LINEAR and pulse takes PULSE, giving
			// LINEAR + "#" + PULSE. Segments are written in label order, so reordering the labels
			// without reordering the segments breaks that correspondence.
			gameEnd_Levelup_pulse = new Ani("gameEnd_Levelup_pulse", 1f, 0f, new string[] { "medal", "pulse" }, LINEAR + "#" + PULSE);
			gameEnd_Levelup_stars = new Ani("gameEnd_Levelup_stars", 1.5f, 0f, new string[] { "move", "twinkle" }, LINEAR + "#" + PULSE);
			gameEnd_text = new Ani("gameEnd_text", 0.5f, 0f, new string[] { "fade", "y" }, LINEAR + "#" + LINEAR);
			homeAlerts = new Ani("homeAlerts", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			homePopin = new Ani("homePopin", 0.35f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			homePopout = new Ani("homePopout", 0.35f, 0f, new string[] { "scaleX", "scaleY", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			lobbyActivePopIn = new Ani("lobbyActivePopIn", 0.3f, 0f, new string[] { "posY", "scaleX", "scaleY" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			lobbyActivePopOut = new Ani("lobbyActivePopOut", 0.3f, 0f, new string[] { "scaleX", "scaleY" }, LINEAR + "#" + LINEAR);
			lobbyRemoveBtnPopIn = new Ani("lobbyRemoveBtnPopIn", 0.3f, 0f, new string[] { "scaleOff", "scaleOn" }, LINEAR + "#" + LINEAR);
			lobbyWaitingPopIn = new Ani("lobbyWaitingPopIn", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			lobbyWaitingPopOut = new Ani("lobbyWaitingPopOut", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			mapFlip = new Ani("mapFlip", 0.4f, 0f, new string[] { "alpha", "rot", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			mapIndexNewCycle = new Ani("mapIndexNewCycle", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			mapIndexOldCycle = new Ani("mapIndexOldCycle", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			nameButtonMoveUp = new Ani("nameButtonMoveUp", 0.3f, 0f, new string[0], string.Empty);
			nameButtonPopin = new Ani("nameButtonPopin", 0.3f, 0f, new string[] { "scale" }, LINEAR);
			// nameButtonPopOut's second number, 0.05, is the smallest non-zero one in the sheet,
			// while the matching nameButtonPopin above uses 0.
			nameButtonPopOut = new Ani("nameButtonPopOut", 0.3f, 0.05f, new string[] { "scale" }, LINEAR);
			nameRandomiseButton = new Ani("nameRandomiseButton", 0.3f, 0f, new string[] { "rot" }, LINEAR);
			nextButton = new Ani("nextButton", 1f, 0f, new string[] { "x" }, PULSE);
			playerTrayCardFocusIn = new Ani("playerTrayCardFocusIn", 0.3f, 0f, new string[] { "y" }, LINEAR);
			playerTrayCardFocusOut = new Ani("playerTrayCardFocusOut", 0.3f, 0f, new string[] { "y" }, LINEAR);
			popupIn = new Ani("popupIn", 0.3f, 0f, new string[] { "y" }, LINEAR);
			popupOut = new Ani("popupOut", 0.3f, 0f, new string[] { "y" }, LINEAR);
			preGameFlash = new Ani("preGameFlash", 0.5f, 0f, new string[] { "f" }, LINEAR);
			preGameToken = new Ani("preGameToken", 0.6f, 0f, new string[] { "x", "y" }, LINEAR + "#" + LINEAR);
			titleIn = new Ani("titleIn", 0.3f, 0f, new string[] { "y" }, LINEAR);
			titleOut = new Ani("titleOut", 0.3f, 0f, new string[] { "y" }, LINEAR);
			toggleTick = new Ani("toggleTick", 0.2f, 0f, new string[] { "scale" }, LINEAR);
			// tokenBounce is the one PULSE row with a non-zero second number (0.1). Every other
			// PULSE row uses 0.
			tokenBounce = new Ani("tokenBounce", 0.4f, 0.1f, new string[] { "scale" }, PULSE);
			tokenGlowPopIn = new Ani("tokenGlowPopIn", 0.3f, 0.1f, new string[] { "alpha", "rot" }, LINEAR + "#" + LINEAR);
			tokenPop = new Ani("tokenPop", 0.3f, 0f, new string[] { "alpha", "scale" }, LINEAR + "#" + LINEAR);
			// tokenRotate has a first number of 1 with a single LINEAR segment, which makes it one
			// of the longer one-way rows.
			tokenRotate = new Ani("tokenRotate", 1f, 0f, new string[] { "rot" }, LINEAR);
			tokenTextDrop = new Ani("tokenTextDrop", 0.3f, 0f, new string[] { "alpha", "y" }, LINEAR + "#" + LINEAR);
			tooltipClose = new Ani("tooltipClose", 0.25f, 0f, new string[] { "move" }, LINEAR);
			tooltipOpen = new Ani("tooltipOpen", 0.25f, 0f, new string[] { "move" }, LINEAR);
			tradeCards = new Ani("tradeCards", 0.5f, 0f, new string[] { "rotation", "xy" }, LINEAR + "#" + LINEAR);
			// trayClose and trayOpen are identical apart from their ids: same numbers, same three
			// labels, same three LINEAR segments.
			trayClose = new Ani("trayClose", 0.3f, 0f, new string[] { "fade", "noVerticalFade", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			trayOpen = new Ani("trayOpen", 0.3f, 0f, new string[] { "fade", "noVerticalFade", "y" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			// tutorial_Arrow puts PULSE first, for bounce, and LINEAR second, for fade. This is
			// the reverse of the gameEnd rows, where LINEAR comes first.
			tutorial_Arrow = new Ani("tutorial_Arrow", 0.8f, 0f, new string[] { "bounce", "fade" }, PULSE + "#" + LINEAR);
			// tutorial_Avatar_Hide and tutorial_Avatar_Show list y before scaleX and scaleY, while
			// homePopin and others list y last. Label order varies between rows even when the
			// label set is the same.
			tutorial_Avatar_Hide = new Ani("tutorial_Avatar_Hide", 0.3f, 0f, new string[] { "y", "scaleX", "scaleY" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			tutorial_Avatar_Move = new Ani("tutorial_Avatar_Move", 0.3f, 0f, new string[] { "y" }, LINEAR);
			tutorial_Avatar_Show = new Ani("tutorial_Avatar_Show", 0.3f, 0f, new string[] { "y", "scaleX", "scaleY" }, LINEAR + "#" + LINEAR + "#" + LINEAR);
			// tutorial_Mask uses the labels max and min, which name bounds rather than a property,
			// each with a LINEAR segment.
			tutorial_Mask = new Ani("tutorial_Mask", 0.3f, 0f, new string[] { "max", "min" }, LINEAR + "#" + LINEAR);
			tutorial_SpeechBubble_Hide = new Ani("tutorial_SpeechBubble_Hide", 0.3f, 0f, new string[] { "scaleX", "scaleY" }, LINEAR + "#" + LINEAR);
			tutorial_SpeechBubble_Move = new Ani("tutorial_SpeechBubble_Move", 0.3f, 0f, new string[] { "y" }, LINEAR);
			tutorial_SpeechBubble_Show = new Ani("tutorial_SpeechBubble_Show", 0.3f, 0f, new string[] { "scaleX", "scaleY" }, LINEAR + "#" + LINEAR);
			// waves is the only row with two PULSE segments, one for offset and one for alpha, and
			// its first number is 4.
			waves = new Ani("waves", 4f, 0f, new string[] { "offset", "alpha" }, PULSE + "#" + PULSE);

			// Every field is passed here in declaration order, with a => a.id as the key selector.
			// A row built above but left out of this list stays reachable through its field but is
			// not among the rows given to the sheet. This call must stay last, because an earlier
			// call would see fields that are null on the first run, or the previous objects on
			// later runs.
			SetRows(a => a.id,
				_castActiveAvatarPopUp, _castActivePanelPopUp, _castInactiveAvatarPopUp, _castInactivePanelPopUp,
				backgroundPopin, BigScreen_MiddleAvatar_Anim, BigScreen_MiddleAvatar_In, BigScreen_MiddleAvatar_Out,
				BigScreen_Panel_in, BigScreen_Panel_out, BigScreen_SideAvatars_In, BigScreen_SideAvatars_Out,
				bouncingButtons, camModeAttackBattle, camModeAttackPlan, camModeInitial,
				camModeSnapZoomRelease, camSequence, camSequenceWiggle, cardFadeOut,
				cardPopIn, cardPopOut, cast_news_bg, cast_news_icon_bounce,
				cast_news_icon_in, cast_news_icon_out, cast_news_text, cast_popupAlert_in,
				cast_popupAlert_out, castActiveAvatarPopDown, castActiveCardGet, castActiveCardPopDown,
				castActiveCardPopUp, castActiveInfoFade, castActivePanelPopDown, castActivePercentageTranslate,
				castActiveUnitTranslate, castContinentLabel, castInactiveAvatarPopDown, castInactiveCardPopDown,
				castInactiveCardPopUp, castInactivePanelPopDown, castPanelShiftHorizontal, castPanelShiftVertical,
				castPanelShiftVerticalDown, castPanelShiftVerticalUp, castPlayerInfoNewCycle, castPlayerInfoOldCycle,
				countryActiveIn, countryActiveOut, game_allianceFlagDrop, game_alliancePanelPop,
				game_playerAlertBubble, gameActionText, gameAttackCountryBleed, gameAttackDice,
				gameAttackTrayDiceIn, gameAttackTrayDiceOut, gameAttackTrayFiguresIn, gameAttackTrayFiguresOut,
				gameBattleBlitzCopyIn, gameBattleBlitzCopyOut, gameButtonsIn, gameButtonsOut,
				gameEnd_Levelup_glow, gameEnd_Levelup_pulse, gameEnd_Levelup_stars, gameEnd_text,
				homeAlerts, homePopin, homePopout, lobbyActivePopIn,
				lobbyActivePopOut, lobbyRemoveBtnPopIn, lobbyWaitingPopIn, lobbyWaitingPopOut,
				mapFlip, mapIndexNewCycle, mapIndexOldCycle, nameButtonMoveUp,
				nameButtonPopin, nameButtonPopOut, nameRandomiseButton, nextButton,
				playerTrayCardFocusIn, playerTrayCardFocusOut, popupIn, popupOut,
				preGameFlash, preGameToken, titleIn, titleOut,
				toggleTick, tokenBounce, tokenGlowPopIn, tokenPop,
				tokenRotate, tokenTextDrop, tooltipClose, tooltipOpen,
				tradeCards, trayClose, trayOpen, tutorial_Arrow,
				tutorial_Avatar_Hide, tutorial_Avatar_Move, tutorial_Avatar_Show, tutorial_Mask,
				tutorial_SpeechBubble_Hide, tutorial_SpeechBubble_Move, tutorial_SpeechBubble_Show, waves);
		}
	}
}
