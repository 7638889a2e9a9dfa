using UnityEngine;

public class Platform {

	private static bool _initialized;

	private static PlatformType _type;
	private static bool _isAndroid;
	private static bool _isIOS;
	private static bool _isTvOS;
	private static bool _isChromecast;
	private static bool _isEditor;
	private static bool _isDevelopment;
	private static bool _isRelease;
	private static bool _isStandalone;

	public enum PlatformType {
		Android,
		iOS,
		TvOS
	}

	public static PlatformType type { get { Initialize(); return _type; } }

	public static bool isAndroid { get { Initialize(); return _isAndroid; } }
	public static bool isIOS { get { Initialize(); return _isIOS; } }
	public static bool isTvOS { get { Initialize(); return _isTvOS; } }

	public static bool isChromecast { get { Initialize(); return _isChromecast; } }

	public static bool isEditor { get { Initialize(); return _isEditor; } }
	public static bool isDevelopment { get { Initialize(); return _isDevelopment; } }
	public static bool isRelease { get { Initialize(); return _isRelease; } }
	public static bool isStandalone { get { Initialize(); return _isStandalone; } }

	public static void Initialize() {
		if (_initialized) return;
		_initialized = true;

		#if UNITY_ANDROID
		_type = PlatformType.Android;
		_isAndroid = true;
		_isChromecast = true;
		_isEditor = Application.isEditor;
		_isRelease = true;

		return;
		#endif

		#if UNITY_IOS
		_type = PlatformType.iOS;
		_isIOS = true;
		_isEditor = Application.isEditor;
		#if UNITY_TVOS
		_type = PlatformType.TvOS;
		_isTvOS = true;
		#else
		_isRelease = true;
		#endif

		return;
		#endif
	}
}
