/// <summary>
/// Small value sets for wrapper calls: a yes/no flag, social providers, event phases, push
/// services, capture size and permission state.
/// </summary>
public enum AN_Bool {
	/// <summary>
	/// Yes is 0 and No is 1, the reverse of reading 0 as false.
	/// </summary>
	Yes = 0,
	No  = 1
}


public enum AN_SoomlaSocialProvider {
	FACEBOOK = 1,
	TWITTER  = 2,
	GOOGLE   = 3,
	INSTAGRAM= 4
}


public enum AN_SoomlaEventType {
	SOOMLA_EVENT_STARTED  = 1,
	SOOMLA_EVENT_FINISHED = 2,
	SOOMLA_EVENT_CNACELED = 3,
	SOOMLA_EVENT_FAILED   = 4,
}


public enum AN_PushNotificationService  {
	Google   = 0,
	OneSignal= 1,
	Parse    = 2
}


public enum AN_CameraCaptureType  {
	Thumbnail  = 0,
	FullSizePhoto= 1
}


public enum AN_PermissionState
{
	PERMISSION_GRANTED  = 0,
	/// <summary>
	/// Denied is -1, not 1.
	/// </summary>
	PERMISSION_DENIED   = -1
}
