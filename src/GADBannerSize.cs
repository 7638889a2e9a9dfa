//Mapped to:
// com.google.android.gms.ads.AdSize:
//   AdSize.BANNER
//  -AdSize.SMART_BANNER
//  -AdSize.FULL_BANNER
//  -AdSize.LEADERBOARD
//  -AdSize.MEDIUM_RECTANGLE
public enum GADBannerSize
{
	/// <summary>
	/// Starts at 1, so a default 0 matches no banner size.
	/// </summary>
	BANNER  = 1,
	SMART_BANNER = 2,
	FULL_BANNER = 3,
	LEADERBOARD = 4,
	MEDIUM_RECTANGLE = 5
}
