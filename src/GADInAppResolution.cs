/// <summary>
/// Result of an in-app purchase flow: success is 0, followed by failure, invalid product and
/// cancelled.
/// </summary>
public enum GADInAppResolution
{
	RESOLUTION_SUCCESS= 0,
	RESOLUTION_FAILURE= 1,
	RESOLUTION_INVALID_PRODUCT  = 2,
	RESOLUTION_CANCELLED   = 3
}
