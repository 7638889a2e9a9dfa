/// <summary>
/// Value sets for permission status, gender, profile image size and HTTP method.
/// </summary>
public enum FB_PermissionStatus {
	Granted = 0,
	Declined = 1
}

public enum FB_Gender {
	Male = 1,
	Female = 2
}

public enum FB_ProfileImageSize {
	large,
	normal,
	small,
	square
}

public enum FB_HttpMethod {
	GET = 0,
	POST = 1,
	DELETE = 2
}
