using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game constants: the kind of game being set up, the player colours and the online inactivity
/// timings.
/// </summary>
public static class Config
{
	public enum eGameSetupType
	{
		localSingle,
		localGroup,
		friendsHost,
		friendsJoin,
		onlineHost,
		onlineJoin
	}

	/// <summary>
	/// The player colours in index order, as a player's idxColor is cast to it. The order matches
	/// colors and UiColors.fontOutlineColors.
	/// </summary>
	public enum AvatarColor
	{
		Red,
		Green,
		Blue,
		Yellow,
		Orange,
		Purple
	}

	public static eGameSetupType setupGameType = eGameSetupType.localSingle;

	/// <summary>
	/// Any game played over the network, with friends or with strangers.
	/// </summary>
	public static bool SetupIsOnline {
		get { return SetupIsFriends || setupGameType == eGameSetupType.onlineHost || setupGameType == eGameSetupType.onlineJoin; }
	}

	public static bool SetupIsFriends {
		get { return setupGameType == eGameSetupType.friendsHost || setupGameType == eGameSetupType.friendsJoin; }
	}

	/// <summary>
	/// Player colours as rich text hex (no '#'), indexed by idxColor; up to 6 players.
	/// </summary>
	public static string[] hexPlayerColorTooltip = new string[] { "d93333", "73b326", "268cd9", "f2cc33", "f2801a", "8c66cc" };

	public static Color[] colors = new Color[] {
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[0]),
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[1]),
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[2]),
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[3]),
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[4]),
		ToolsColor.HexToColor_24bit(hexPlayerColorTooltip[5])
	};

	/// <summary>
	/// The fill of a player's card, indexed by idxColor.
	/// </summary>
	public static Color[] colorsCards_Main = (Color[])colors.Clone();

	/// <summary>
	/// One colour per continent index.
	/// </summary>
	public static Color[] colorsContinent = new Color[] {
		new Color(0.80f, 0.62f, 0.35f, 1f),
		new Color(0.45f, 0.65f, 0.40f, 1f),
		new Color(0.40f, 0.55f, 0.75f, 1f),
		new Color(0.75f, 0.45f, 0.40f, 1f),
		new Color(0.60f, 0.50f, 0.70f, 1f),
		new Color(0.85f, 0.78f, 0.45f, 1f),
		new Color(0.40f, 0.70f, 0.70f, 1f),
		new Color(0.70f, 0.55f, 0.60f, 1f)
	};

	/// <summary>
	/// A territory nobody owns.
	/// </summary>
	public static Color colorEmpty = new Color(0.6f, 0.6f, 0.6f, 1f);
	public static Color colorContinentBorderEmpty = new Color(0.35f, 0.35f, 0.35f, 1f);

	/// <summary>
	/// Seconds of inactivity in an online game: x gives the warning, y hands the player to the
	/// automation. Claiming by hand is quick, so it gets shorter times.
	/// </summary>
	public static Vector2 multiplayerAutomateNormal_AlertExecute = new Vector2(30f, 45f);
	public static Vector2 multiplayerAutomateManualClaim_AlertExecute = new Vector2(15f, 30f);

	/// <summary>
	/// Tints image in the player colour colorIdx; an index outside the colours (such as -1) gives
	/// the empty colour.
	/// </summary>
	public static void SetSpriteColor(Image image, int colorIdx)
	{
		if (image == null) return;
		image.color = colorIdx >= 0 && colorIdx < colors.Length ? colors[colorIdx] : colorEmpty;
	}

	/// <summary>
	/// Each game mode shows in the colour of the same index; the tutorial uses index 2.
	/// </summary>
	public static void SetGameModeColour(Image image, GameManager.eGameMode gameMode)
	{
		SetSpriteColor(image, (int)gameMode);
	}

	public static Color GetGameModeColor(GameManager.eGameMode gameMode)
	{
		return colors[(int)gameMode];
	}

	public static Color GetGameModeOutlineColor(GameManager.eGameMode gameMode)
	{
		return UiColors.GetFontOutlineColor((int)gameMode);
	}

	public static Color GetTutorialOutlineColor()
	{
		return UiColors.GetFontOutlineColor(2);
	}
}
