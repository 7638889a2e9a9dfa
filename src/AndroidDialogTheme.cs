//Mapped to:
//import android.R.style;

public enum AndroidDialogTheme {
	/// <summary>
	/// Numbered 0 to 4 in the order of the themes listed above.
	/// </summary>
	ThemeDeviceDefaultDark  = 0,
	ThemeDeviceDefaultLight = 1,
	ThemeHoloDark           = 2,
	ThemeHoloLight          = 3,
	ThemeTraditional        = 4
}
