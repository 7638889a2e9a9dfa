/// <summary>
/// The sign-in outcomes the settings screen answers, under the RiskErrorCode that RiskUser
/// reports for each.
/// </summary>
public enum Errors
{
	// The social account is linked to another user
	LinkedToDifferentUser = (int)RiskErrorCode.INCORRECT_FACEBOOK_ACCOUNT,
	GooglePlayError_AlreadyLinkedToOtherUser = (int)RiskErrorCode.INCORRECT_GOOGLEPLAY_ACCOUNT,
	GameCenterError_AlreadyLinkedToOtherUser = (int)RiskErrorCode.INCORRECT_GAMECENTER_ACCOUNT,

	// The social network could not be signed in to
	LoginFacebookConnectionError = (int)RiskErrorCode.FACEBOOK_CONNECTION_ERROR,
	LoginGooglePlayConnection = (int)RiskErrorCode.GOOGLEPLAY_CONNECTION_ERROR,
	LoginGameCenterConnectionError = (int)RiskErrorCode.PLATFORM_NEEDS_BE_IOS
}
