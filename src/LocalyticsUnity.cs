/*
 * A singleton MonoBehaviour that picks a platform-specific iLocalyticsUnity implementation in
 * Awake and forwards each public call to it unchanged. Awake also sets custom dimensions 1 and 0
 * and keeps the object across scene loads. Unity's pause callback is mapped onto the proxy's
 * AppPause and AppResume. Init reaches the proxy at most once, guarded by a static flag.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Localytics Unity main class
 **/
public class LocalyticsUnity : SA_Singleton<LocalyticsUnity> {


	/// <summary>
	/// Static, so the once-only guard in Init is shared by every instance rather than kept per
	/// object.
	/// </summary>
	static  bool _IsInitialized = false;

	private iLocalyticsUnity _Proxy;


	void Awake() {

		// Any platform not listed, the editor included, falls through to LA_Editor.
		switch (Application.platform) {
		case RuntimePlatform.Android:
			_Proxy = new LA_Android();
			break;
		case RuntimePlatform.IPhonePlayer:
			_Proxy = new LA_IOS();
			break;
		case RuntimePlatform.tvOS:
			_Proxy = new LA_TVOS();
			break;
		default:
			_Proxy = new LA_Editor();
			break;
		}

	
		//PreInit Custom dimension
		SA_Singleton<LocalyticsUnity>.Instance.SetCustomDimension (1, Application.internetReachability.ToString());
		// Dimension 0 is "TRUE" or "FALSE" depending on RiskUser.IsPremium; dimension 1 is the
		// text of the current reachability value.
		SA_Singleton<LocalyticsUnity>.Instance.SetCustomDimension(0, RiskUser.IsPremium ? "TRUE" : "FALSE" );

		DontDestroyOnLoad(gameObject);
	}

	void OnApplicationPause(bool IsPaused) {

		// True when the app goes to the background, false when it comes back.
		if (IsPaused) {
			_Proxy.AppPause ();
		} else {
			_Proxy.AppResume();
		}
	}



	//--------------------------------------
	// Public Methods
	//--------------------------------------

	public static bool IsInitialized {
		get {
			return _IsInitialized;
		}
	}

	public void Init() {
		if(_IsInitialized) {
			return;
		}

		_Proxy.Init ();

		_IsInitialized = true;

	}

	public void SetCustomDimension (int dimension, string value) {
		_Proxy.SetCustomDimension(dimension, value);
	}



	public void SetIdentifier(string identifier, string value) {
		_Proxy.SetIdentifier(identifier, value);
	}


	//customer profile

	public void SetCustomerId(string id) {
		_Proxy.SetCustomerId(id);
	}

	public void SetCustomerFirstName(string value) {
		_Proxy.SetCustomerFirstName (value);
	}

	public void SetCustomerLastName(string value) {
		_Proxy.SetCustomerLastName (value);
	}

	public void SetCustomerFullName(string value) {
		_Proxy.SetCustomerFullName (value);
	}

	public void SetCustomerEmail(string value) {
		_Proxy.SetCustomerEmail (value);
	}


	//tagging

	public void TagScreen(string value) {
		_Proxy.TagScreen (value);
	}

	public void TagEvent(string eventName, Dictionary<string, string> attributes = null) {
		_Proxy.TagEvent(eventName, attributes);
	}


}
