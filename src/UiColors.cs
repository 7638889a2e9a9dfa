/*
 * A static palette of UI font and background colors, plus six outline colors indexed by avatar
 * color.
 */
using UnityEngine;

public static class UiColors {

    public static Color FontWhite = new Color(0.929f, 0.929f, 0.929f, 1f);
    public static Color FontYellow = new Color(0.922f, 0.792f, 0.318f, 1f);
    /// <summary>
    /// An alias that returns the current value of FontFriendCardDark.
    /// </summary>
    public static Color FontInfoBrown { get { return FontFriendCardDark; } }
    public static Color FontFriendCardDark = new Color(0.243f, 0.216f, 0.188f, 1f);
    public static Color FontFriendCardLight = new Color(0.965f, 0.914f, 0.827f, 1f);
    public static Color FontHelpBlue = new Color(0f, 0.552f, 0.853f, 1f);
    public static Color FontAlertBrown = new Color(0.31f, 0.2f, 0.078f, 1);
    public static Color FontErrorRed = new Color(0.627f, 0.133f, 0.184f, 1);
    public static Color BackgroundDarkBlue = new Color(0.051f, 0.235f, 0.341f, 1f);

    public static Color[] fontOutlineColors = new Color[] {
        new Color(0.627f, 0.133f, 0.184f, 1),//red
        new Color(0.275f, 0.396f, 0.075f, 1),//green
        new Color(0f, 0.341f, 0.533f, 1),//blue
        new Color(0.576f, 0.357f, 0f, 1),//yellow
        new Color(0.627f, 0.235f, 0.035f, 1),//orange
        new Color(0.282f, 0.224f, 0.459f, 1)//purple
    };

    /// <summary>
    /// Casts the enum straight to an index with no range check, so enum values must line up in
    /// order with the six entries.
    /// </summary>
    public static Color GetFontOutlineColor (Config.AvatarColor color) {
        return fontOutlineColors[(int)color];
    }

    /**
     * some warnings arrive as index number off a other value. so its  just easier to pass a int
     */
    public static Color GetFontOutlineColor (int color) {
        // Out-of-range indices fall back to white: 6 or -1 returns Color.white, while 5 returns
        // the last entry.
        if (color < 0 || color >= fontOutlineColors.Length) {
            return Color.white;
        }
        return fontOutlineColors[color];
    }
}
