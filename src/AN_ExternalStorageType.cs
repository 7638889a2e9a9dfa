/// <summary>
/// Storage folder categories numbered 0 to 9, one for each kind of media or file.
/// </summary>
public enum AN_ExternalStorageType  {
	Music     = 0,
	Podcasts  = 1,
	Ringtones = 2,
	Alarms    = 3,
	Notifications = 4,
	Pictures  = 5,
	Movies    = 6,
	Download  = 7,
	DCIM      = 8,
	Documents = 9
}
