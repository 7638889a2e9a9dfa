/*
 * Singleton MonoBehaviour that drives the Chromecast remote display. Awake stores the instance and
 * hooks the plugin's session, device and error events. Init must follow, because it registers
 * every child cast screen by state, sets up both canvases and cameras, and builds the pause
 * texture. Goto switches the current screen. Connect and Disconnect start and end sessions. Update
 * watches Wi-Fi loss, pause time and idle time, and from those it reconnects or disconnects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Google.Cast.RemoteDisplay;
using DG.Tweening;
using System;
using System.Collections;
using eState = BaseScreenCast.eState;

public class UIManagerCast : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. Every static member goes through it, so they all need Awake to have run.
	/// </summary>
	public static UIManagerCast		instance;

	public bool									showChromecastInEditor;

	//shaders
	public Shader								shaderRttQuads;

	public Camera								camWorldMobile;
	public Camera								camWorldChromecast;

	public CastRemoteDisplayManager				castRemoteDisplayManager;

	/// <summary>
	/// Filled once in Setup_Ui. When two screens share a state, the first one found is kept.
	/// </summary>
	private static Dictionary<eState, BaseScreenCast> states = new Dictionary<eState, BaseScreenCast>();
	public static BaseScreenCast			current = null;
	/// <summary>
	/// float.MaxValue stops the matching Update timeout from firing: for the pause timer,
	/// pauseStartTime &lt; now is false; for the idle timer, now minus MaxValue is never above 300.
	/// </summary>
	private float lastIdleTime = float.MaxValue;
	private float pauseStartTime = float.MaxValue;

	private DateTime loseFocusTime;
	private bool wifiDroppedOut;
	/// <summary>
	/// Kept so Disconnect can stop the connection-check coroutine.
	/// </summary>
	private static IEnumerator IChromecastConnectedProperly;
	private static bool isPluginSessionActive = false;
	/// <summary>
	/// Starts non-empty, so Update and the focus handling run before the first Connect. Disconnect
	/// sets it to empty, which turns both off.
	/// </summary>
	private static string lastConnectedDeviceId = "UNDEFINED";
	

	private void Awake()
	{
		instance = this;

		//cast
		if(castRemoteDisplayManager == null)
		{
			castRemoteDisplayManager = FindObjectOfType<CastRemoteDisplayManager>();
			// Only an error is logged here. The plugin listeners are registered only when a
			// manager was found.
			if(castRemoteDisplayManager == null) Debug.LogError("CastRemoveDisplayManager not found!, assign in component");
		}
		if(castRemoteDisplayManager != null)
		{
			castRemoteDisplayManager.RemoteDisplaySessionStartEvent.AddListener(OnRemoteDisplaySessionStart);
			castRemoteDisplayManager.RemoteDisplaySessionEndEvent.AddListener(OnRemoteDisplaySessionEnd);
			castRemoteDisplayManager.CastDevicesUpdatedEvent.AddListener(OnCastDevicesUpdated);
			castRemoteDisplayManager.RemoteDisplayErrorEvent.AddListener(OnCastError);
		}
	}

	//INIT
	public static void Init()
	{
		Setup_Ui();

		Setup_Cast();

		instance.SetPauseTexture();
	}

	private static void Setup_Ui()
	{
		// The list is empty, so every registered screen is exited right after its Init.
		eState[] doNotDisableList = new eState[0];


		BaseScreenCast[] allChromecastScreens = instance.gameObject.GetComponentsInChildren<BaseScreenCast>();

		for (int i = 0; i < allChromecastScreens.Length; ++i)
		{
			BaseScreenCast ui = allChromecastScreens[i];

			// Init runs on every screen found, including duplicates, before the duplicate check.
			ui.Init();

			if(!states.ContainsKey(ui.state))
			{
				states.Add(ui.state, ui);

				if (Array.IndexOf(doNotDisableList, ui.state) == -1)
				{
					ui.Exit();
				}
			}
			else
				Debug.LogError("UiManager: We are trying to add '" + ui.state + "' twice");
		}

		// Reapplies the stored inset to all registered screens.
		SetScreenInset(Settings.CCInsetAmount);
	}

	public static void Goto(eState target)
	{
		// While the cast object is inactive, only the target is recorded, with no Enter or Exit.
		// Connect later calls Goto on that state to actually enter it. Calling Goto on the current
		// state exits it and enters it again.
		if (instance.gameObject.activeSelf)
		{
			if (states.ContainsKey(target))
			{
				if (current != null)
					current.Exit();

				current = states[target];
				current.Enter();

				// Whenever a non-idle target is entered, the idle screen is exited if it is still
				// active.
				if (target != eState.idle)
				{
					BaseScreenCast idle;
					if (states.TryGetValue(eState.idle, out idle))
					{
						if (idle.isActive)
							idle.Exit();
					}
				}
			}
		}
		else if (states.ContainsKey(target))
			current = states[target];
	}

	public static Camera					camera { get { return instance.camWorldChromecast; } }


	//setup presets (prefab auxiliar getters)
	public static PlayerSelectScreenCast	settingsPlayers	{ get { return Get<PlayerSelectScreenCast>(eState.settingsPlayers); } }
	public static MapSelectScreenCast		settingsMap		{ get { return Get<MapSelectScreenCast>(eState.settingsMap); } }
	public static GameScreenCast			game			{ get { return Get<GameScreenCast>		(eState.game); } }
	public static GameEndScreenCast			gameEnd			{ get { return Get<GameEndScreenCast>	(eState.gameEnd); } }

	public static void Setup_Cast()
	{
		// The mobile canvas belongs to UIManager. The cast canvas sits on this object.
		Canvas canvasCast	= UIManager.instance.GetComponent<Canvas>();
		Canvas canvasWorld	= instance.GetComponent<Canvas>();

		if (instance.castRemoteDisplayManager != null)
		{
			// The mobile canvas renders in screen space through camWorldMobile. The cast canvas is
			// placed in world space in front of camWorldChromecast.
			SetupRttCamera(false, canvasCast, instance.camWorldMobile,								null					);
			SetupRttCamera(true,  canvasWorld, instance.castRemoteDisplayManager.RemoteDisplayCamera, instance.camWorldChromecast	);
		}

		instance.camWorldChromecast.backgroundColor	= ToolsColor.HexToColor_24bit("2b2826");
		instance.camWorldMobile.backgroundColor		= ToolsColor.HexToColor_24bit("2b2826");

		// The object is deactivated first. Enable turns it back on only in the editor with
		// showChromecastInEditor set.
		instance.gameObject.SetActive(false);
		if (instance.showChromecastInEditor && Application.isEditor)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}

	void OnApplicationFocus(bool focus)
	{
		// An empty device ID means the user disconnected on purpose: nothing to reconnect.
		if(string.IsNullOrEmpty(lastConnectedDeviceId)) return;

		if(focus)
		{
			// Reconnects only when focus was lost for more than 3 seconds and the plugin component
			// is not active and enabled.
			if((DateTime.UtcNow - loseFocusTime).TotalSeconds > 3 && instance != null && instance.castRemoteDisplayManager && !instance.castRemoteDisplayManager.isActiveAndEnabled )
			{
				Connect(lastConnectedDeviceId);
			}
		}
		else
		{
			loseFocusTime = DateTime.UtcNow;
		}
		
		// Any focus change, gained or lost, clears the connecting flag.
		Settings.attemptingToConnectToCC = false;
	}

	void OnApplicationQuit()
	{
		Settings.attemptingToConnectToCC = false;
	}

	private void Update()
	{
		if (string.IsNullOrEmpty(lastConnectedDeviceId)) return;

		// Leaving the LAN sets wifiDroppedOut. Returning to the LAN clears it, restarts the idle
		// timer, and reconnects to the last device after 1 second through a DOTween delayed call.
		if (!wifiDroppedOut && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			wifiDroppedOut = true;
		}
		else if (wifiDroppedOut && Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			wifiDroppedOut = false;

			lastIdleTime = Time.unscaledTime;

			DOVirtual.DelayedCall(1f, () => {Connect(lastConnectedDeviceId);} );
		}

		// Timeouts run only while Wi-Fi is up. A pause takes priority, so touches do not reset the
		// idle timer during a pause. For example, a pause starting at t=100 disconnects once t
		// passes 1300. Without a pause, 300 seconds with no touches disconnects. Each timer is
		// reset to MaxValue so it fires once.
		if (!wifiDroppedOut)
		{
			if(pauseStartTime < Time.unscaledTime)
			{
				if (Time.unscaledTime - pauseStartTime > 1200)
				{
					pauseStartTime = float.MaxValue;

					Disconnect();
				}
			}
			else if (Input.touchCount > 0)
			{
				lastIdleTime = Time.unscaledTime;
			}
			else if (Time.unscaledTime - lastIdleTime > 300)
			{
				lastIdleTime = float.MaxValue;

				Disconnect();
			}
		}
	}

	public static void ResetIdleTime()
	{
		instance.lastIdleTime = Time.unscaledTime;
	}

	public static void GamePaused()
	{
		instance.pauseStartTime = Time.unscaledTime;
	}

	public static void GameUnpaused()
	{
		instance.pauseStartTime = float.MaxValue;
	}

	private static void SetupRttCamera(bool isChrome, Canvas canvas, Camera cameraPlugin, Camera cameraWorld)
	{
		// The plane distance of 64 matches the forward offset of 64 given to the cast canvas
		// below.
		canvas.planeDistance = 64;

		if (!isChrome)
		{
			// The audio listener on the mobile camera is turned off here. Disable turns it back
			// on.
			if (cameraPlugin.gameObject.GetComponent<AudioListener>() != null)
			{
				cameraPlugin.gameObject.GetComponent<AudioListener>().enabled = false;
			}

			canvas.renderMode	= RenderMode.ScreenSpaceCamera;
			canvas.worldCamera	= cameraPlugin;
		}
		else
		{
			// The cast canvas is sized to 1280 by 720 units, scaled down, and set 64 units in
			// front of the cast camera.
			int resX = 1280;
			int resY = 720;

			int rttB = LayerMask.NameToLayer("rttB");

			canvas.renderMode					= RenderMode.WorldSpace;
			canvas.worldCamera					= cameraWorld;
			canvas.transform.SetParent			(cameraWorld.transform, true);
			canvas.transform.localScale			= Vector3.one * 0.1028233f;
			canvas.transform.localRotation		= Quaternion.identity;
			canvas.transform.localPosition		= Vector3.forward * 64;
			((RectTransform)canvas.transform).sizeDelta = new Vector2(resX, resY);// set size without the inset
		}
	}

	public static bool isEnabled { get { return instance.gameObject.activeSelf; } }

	/// <summary>
	/// Cameras are switched on before the root object, and only when a plugin manager exists.
	/// </summary>
	private static void Enable()
	{
		if (instance.castRemoteDisplayManager != null)
		{
			Camera liveCamera = instance.castRemoteDisplayManager.RemoteDisplayCamera;

			instance.camWorldChromecast			.gameObject.SetActive	(true);
			liveCamera							.gameObject.SetActive	(true);
			liveCamera												.enabled = true;
		}

		instance.gameObject.SetActive(true);
	}
	private static void Disable()
	{
		//disable chromecast objects
		instance.camWorldChromecast.gameObject		.SetActive(false);
		instance.camWorldMobile.GetComponent<AudioListener>().enabled = true;

		if (instance.castRemoteDisplayManager != null)
		{
			instance.castRemoteDisplayManager.RemoteDisplayCamera			.gameObject.SetActive	(false);
			instance.castRemoteDisplayManager.RemoteDisplayCamera									.enabled = false;
		}

		instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// isPluginSessionActive stays false until OnRemoteDisplaySessionStart sets it. isConnecting
	/// stays true until a session start, a session end or an error clears it. Enable runs before
	/// Goto, because Goto only enters screens while the object is active. The current screen is
	/// re-entered, or idle when there is none.
	/// </summary>
	public static void Connect(string deviceId)
	{
		Debug.Log("CONNECTED");

		isPluginSessionActive = false;
		
		if(!isEnabled)
		{
			Enable();
		}

		instance.castRemoteDisplayManager.SelectCastDevice(deviceId);

		lastConnectedDeviceId = deviceId;

		isConnecting = true;

		IChromecastConnectedProperly = Main.CoroutineStart(ChromecastConnectedProperly());

		if (current != null)
		{
			Goto(current.state);
		}
		else
		{
			Goto(eState.idle);
		}

		Data.achievements.a_playChromecastGame.UnlockAchievement();

		if (UIManager.current != null)
		{
			UIManager.current.ChromecastConnected();
		}

		DAudio.OnChromecastChange();
	}

	/// <summary>
	/// Keeps attemptingToConnectToCC set for at least 3 seconds. If no touch is present at that
	/// moment, it waits one more frame before clearing the flag.
	/// </summary>
	private static IEnumerator ChromecastConnectedProperly()
	{
		Settings.attemptingToConnectToCC = true;

		yield return new WaitForSeconds(3f);

		if (Input.touchCount == 0)
		{
			yield return 0;
		}

		Settings.attemptingToConnectToCC = false;
	}

	/// <summary>
	/// Goto to idle runs before Disable, so the idle screen is entered while the object is still
	/// active. The empty device ID stops Update and the focus handling from reconnecting.
	/// </summary>
	public static void Disconnect()
	{
		Goto(eState.idle);
		Disable();

		lastConnectedDeviceId = string.Empty;

		instance.castRemoteDisplayManager.StopRemoteDisplaySession();

		Settings.attemptingToConnectToCC = false;

		if(IChromecastConnectedProperly != null)
		{
			Main.CoroutineStop(IChromecastConnectedProperly);
		}

		DAudio.OnChromecastChange();
	}

	//get refs
	public static IList<CastDevice> castDevices
	{
		get { return instance.castRemoteDisplayManager.GetCastDevices(); }
	}
	public static bool isConnected
	{
		get { return isPluginSessionActive; }
	}

	public static bool isConnecting { get; private set; }

	public static CastDevice castConnected
	{
		// Looks for the device whose ID matches the plugin's selected device. Returns null when
		// the device list is null or empty.
		get
		{
			if(castDevices != null && castDevices.Count > 0)
			{
				foreach (var castDevice in castDevices)
				{
					// Falls back to the first listed device when the selected one is missing.
					if (castDevice.DeviceId == instance.castRemoteDisplayManager.GetSelectedCastDevice().DeviceId)
					{
						return castDevice;
					}
				}
				return castDevices[0];
			}
			else
			{
				return null;
			}
		}
	}

	//SET
	private static T Get<T>(eState state) where T : BaseScreenCast
	{
		if (states.ContainsKey(state))
		{
			return (T)states[state];
		}
		else
		{
			Debug.Log("Error: Chromecast ui state '" + state + "' can not be found");
			return null;
		}
	}

	/// <summary>
	/// Returns true when pos lies inside any Button or Slider, or inside a raycast-blocking
	/// CanvasGroup other than the current screen's own object. GetComponentsInChildren scans only
	/// active children here.
	/// </summary>
	public static bool GetHit(Vector3 pos)
	{				
		var buttons = instance.gameObject.GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(button.transform as RectTransform, pos))
				return true;
		}

		var sliders = instance.gameObject.GetComponentsInChildren<Slider>();
		foreach (Slider slider in sliders)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(slider.transform as RectTransform, pos))
				return true;
		}

		var blockers = instance.gameObject.GetComponentsInChildren<CanvasGroup>();
		foreach (CanvasGroup blocker in blockers)
		{
			if (blocker != null && blocker.gameObject != null && blocker.gameObject != current.gameObject && blocker.blocksRaycasts && RectTransformUtility.RectangleContainsScreenPoint(blocker.transform as RectTransform, pos))
			{
				return true;
			}
		}

		return false;
	}

	//cast events callbacks
	public void OnCastDevicesUpdated(CastRemoteDisplayManager manager)
	{
		UIManager.overlay.popup.content_castDevices.OnUpdateDevices(castDevices);
	}

	public void OnRemoteDisplaySessionStart(CastRemoteDisplayManager manager)
	{
		Debug.Log("CC Session Start");

		isPluginSessionActive = true;
		isConnecting = false;
		
		lastIdleTime = Time.unscaledTime;
		
		SetPauseTexture();
	}

	public void OnRemoteDisplaySessionEnd(CastRemoteDisplayManager manager)
	{
		Debug.Log("CC Session End");

		isPluginSessionActive = false;
		isConnecting = false;
		
		UIManager.overlay.popup.content_castDevices.OnUpdateDevices(castDevices);

		Settings.attemptingToConnectToCC = false;
	}

	public void OnCastError(CastRemoteDisplayManager manager)
	{
		isConnecting = false;

		Settings.attemptingToConnectToCC = false;

		var castError = manager.GetLastError();
		// A missing error or a user cancel closes silently, with no popup.
		if (castError == null || castError.ErrorCode == Google.Cast.RemoteDisplay.CastErrorCode.CANCELED)
		{
			return;
		}

		//handle specific errors here
		if (castError.ErrorCode == Google.Cast.RemoteDisplay.CastErrorCode.FAILED_TO_START_RECEIVER)
		{
			// Both known failure codes open an attention popup with the reconnect text hidden.
			// Each shows its own message.
			PopupContentNoCastDevices.showReconnectText = false;
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castBadOSVersion);
			return;
		}
		else if (castError.ErrorCode == Google.Cast.RemoteDisplay.CastErrorCode.UPDATE_REQUIRED)
		{
			PopupContentNoCastDevices.showReconnectText = false;
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castGooglePlayUpdate);
			return;
		}
		else
		{
			// Any other code opens an error popup with the code and message and logs them.
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, false, false, null, Data.copy.popup_castUnknownError, castError.ErrorCode, castError.Message);

			Debug.LogError("CAST ERROR: " + Enum.GetName(typeof(CastErrorCode), castError.ErrorCode) + " " + castError.Message);
			return;
		}
	}

	

	//MISC
	public static void SetScreenInset(float inset)
	{
		// The inset is stored and then applied to every screen. The rect values scale linearly;
		// for example, an inset of 0.1 passes -5, 4, 5, 4.
		Settings.CCInsetAmount = inset;

		RectTransform rect = null;
		foreach (var screenCastKVP in states)
		{
			rect = screenCastKVP.Value.GetComponent<RectTransform>();
			rect.left(12);
			rect.SetRect(-50*inset, 40*inset, 50*inset, 40*inset);
		}
	}

	private DTranslation.eLanguage languageTexture;
	private Texture2D pauseTexture;

	/// <summary>
	/// Rebuilds the pause texture only when none is cached or the language has changed. The
	/// background quad sits at z=0 and the localized quad sits 0.1 nearer and 0.33 lower, scaled
	/// relative to the background. A temporary orthographic camera of size 0.5, placed at z=-0.5,
	/// renders both quads into a RenderTexture. The pixels are then read into a square texture
	/// whose side is the background's width. Finally the quads and the camera are destroyed and the
	/// source textures unloaded.
	/// </summary>
	private void SetPauseTexture()
	{
		if(pauseTexture == null || Settings.language != languageTexture)
		{
			Texture2D[] rttTexs = { 
				Resources.Load<Texture2D>("ChromecastPaused/CCPaused_bg"),
				Resources.Load<Texture2D>("ChromecastPaused/CCPaused_" + Enum.GetName(typeof(DTranslation.eLanguage), Settings.language))
			};
			GameObject[] rttQuads = new GameObject[2];

			//create 1 pic out of 2 textures
			pauseTexture = new Texture2D(rttTexs[0].width, rttTexs[0].width, TextureFormat.RGB24, false);
			for (int i = 0; i < rttTexs.Length; i++)
			{
				Texture tex			= rttTexs[i];
				rttQuads[i]			= GameObject.CreatePrimitive(PrimitiveType.Quad);
				rttQuads[i].name	= "ccQuadRenderTexture" + i;
				rttQuads[i].transform.position = Vector3.zero + (Vector3.back * i * 0.1f);
				if(i == 1) rttQuads[i].transform.position += Vector3.down * 0.33f;
				rttQuads[i].transform.localScale = new Vector3((float)tex.width / (float)rttTexs[0].width,
				                                               (float)tex.height / (float)rttTexs[0].height, 1);
				MeshRenderer renderer	= rttQuads[i].GetComponent<MeshRenderer>();
				renderer.sharedMaterial	= new Material(Shader.Find("Unlit/Transparent"));
				renderer.sharedMaterial.mainTexture = tex;
			}

			//set up camera
			GameObject quadRenderCamera		= new GameObject("ccQuadRenderCamera");
			quadRenderCamera.transform.position	= Vector3.zero + (Vector3.back * 0.5f);
			Camera cam				= quadRenderCamera.AddComponent<Camera>();
			cam.orthographic					= true;
			cam.orthographicSize				= 0.5f;
			cam.nearClipPlane					= 0;
			cam.farClipPlane					= 1;
			RenderTexture rt		= new RenderTexture(pauseTexture.width, pauseTexture.height, 24);

			cam.targetTexture = rt;
			cam.Render();
			RenderTexture.active = rt;
			pauseTexture.ReadPixels(new Rect(0, 0, pauseTexture.width, pauseTexture.height), 0, 0);
			pauseTexture.Apply();

			//cleanup
			cam.targetTexture		= null;
			RenderTexture.active	= null;
			foreach (var rttQuad in rttQuads) 
			{
				Destroy(rttQuad);
			}
			Destroy(quadRenderCamera);
			foreach (Texture2D t in rttTexs) 
			{
				Resources.UnloadAsset(t);
			}

			languageTexture = Settings.language;
		}

		// The cached texture is handed to the plugin on every call, even when it was not rebuilt.
		castRemoteDisplayManager.RemoteDisplayPausedTexture = pauseTexture;
	}
}
