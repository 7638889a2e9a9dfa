/*
 * Drives a second-screen Chromecast UI as a scene singleton: Awake stores the instance and
 * subscribes to the cast manager's session, device and error events, and Init must run afterwards
 * to register the child UiC modules and prepare cameras and canvases. Goto switches which
 * registered module is entered, and the static registry and current module survive while the
 * object is inactive. Connect and Disconnect turn the cast side on and off, while Update and
 * OnApplicationFocus disconnect after idle or long pauses and reconnect the last device when Wi-Fi
 * or focus comes back. A paused-screen texture is built once per language by rendering two quads
 * offscreen and is handed to the cast manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Google.Cast.RemoteDisplay;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;


public class UiChromecast : MonoBehaviour
{
    //Singleton
    public static UiChromecast instance;

    //Global setup
    public bool showChromecastInEditor;
    public Shader shaderRttQuads;

    //Link to specific objects
    public Camera camWorldMobile;
    public Camera camWorldChromecast;
    public CastRemoteDisplayManager castRemoteDisplayManager;

    //Private chromecast values
    private float lastIdleTime = float.MaxValue;
    /// <summary>
    /// Both this and lastIdleTime use float.MaxValue to mean "not being timed": subtracting it from
    /// the current time gives a negative gap, so neither timeout in Update can fire.
    /// </summary>
    private float pauseStartTime = float.MaxValue;

    /// <summary>
    /// Holds one module per state, keyed by the module's own state field, and is filled only by
    /// Setup_Ui.
    /// </summary>
    private static Dictionary<UiC.eState, UiC> states = new Dictionary<UiC.eState, UiC>();
    /// <summary>
    /// Can be set while the UI is inactive without being entered; Connect later re-enters it once
    /// the object is active.
    /// </summary>
    public static UiC current = null;

    /// <summary>
    /// Becomes true only in OnRemoteDisplaySessionStart, and Connect resets it to false until then.
    /// </summary>
    private static bool isPluginSessionActive = false;
    /// <summary>
    /// An empty string turns off the idle, Wi-Fi and focus reconnect logic, and Disconnect clears
    /// it to that; the initial value is not empty, so that logic runs before any connection.
    /// </summary>
    private static string lastConnectedDeviceId = "UNDEFINED";
    private DateTime loseFocusTime;
    /// <summary>
    /// Remembers that local-network reachability was lost, so the reconnect happens only once, on
    /// the transition back to LAN.
    /// </summary>
    private bool wifiDroppedOut = false;
    /// <summary>
    /// Kept so Disconnect can stop the connect-grace coroutine if it is still running.
    /// </summary>
    private static IEnumerator IChromecastConnectedProperly;

    //TEXTURE
    private DTranslation.eLanguage languageTexture;
    /// <summary>
    /// Cached composite texture, rebuilt only when missing or when Settings.language no longer
    /// matches languageTexture.
    /// </summary>
    private Texture2D pauseTexture;

    //------------------------------------------------------------------------//
    // INIT METHODS																															//
    //------------------------------------------------------------------------//
    private void Awake()
    {
        instance = this;

        // The inspector reference wins; the scene search runs only when it is unset, and the
        // listeners are attached only if a manager was found.
        if (castRemoteDisplayManager == null)
        {
            castRemoteDisplayManager = FindObjectOfType<CastRemoteDisplayManager>();
            if (castRemoteDisplayManager == null)
            {
                Debug.LogError("CastRemoveDisplayManager not found!, assign in component");
            }
        }
        if (castRemoteDisplayManager != null)
        {
            castRemoteDisplayManager.RemoteDisplaySessionStartEvent.AddListener(OnRemoteDisplaySessionStart);
            castRemoteDisplayManager.RemoteDisplaySessionEndEvent.AddListener(OnRemoteDisplaySessionEnd);
            castRemoteDisplayManager.CastDevicesUpdatedEvent.AddListener(OnCastDevicesUpdated);
            castRemoteDisplayManager.RemoteDisplayErrorEvent.AddListener(OnCastError);
        }
    }
    
    /// <summary>
    /// Order matters: Setup_Ui registers the modules, and Setup_Cast then deactivates this object,
    /// so the modules have already been exited before the UI is hidden.
    /// </summary>
    public static void Init()
    {
        Setup_Ui();
        Setup_Cast();

        instance.SetPauseTexture();
    }

    private static void Setup_Ui()
    {
        //Dont's exit them
        UiC.eState[] dontExit = new UiC.eState[]
        {
        };

        //Find and init all the modules
        UiC[] uiCs = instance.gameObject.GetComponentsInChildren<UiC>();

        // Every module gets Init, even a duplicate; only the first module per state is registered,
        // and because dontExit is empty every registered module is exited.
        for (int i = 0; i < uiCs.Length; i++)
        {
            UiC uiC = uiCs[i];

            uiC.Init();

            if (!states.ContainsKey(uiC.state))
            {
                //Add to the list
                states.Add(uiC.state, uiC);

                //exit it if it's not one of the exceptions
                if (Array.IndexOf(dontExit, uiC.state) == -1)
                {
                    uiC.Exit();
                }
            }
            else
                Debug.LogError("UiManager: We are trying to add '" + uiC.state.ToString() + "' twice");
        }

        // Applies the saved inset to all modules now in the registry.
        SetScreenInset(Settings.CCInsetAmount);
    }

    /// <summary>
    /// When the object is inactive, only current is recorded and no Enter or Exit runs. If the
    /// target already equals current, it is exited and entered again.
    /// </summary>
    public static void Goto(UiC.eState target)
    {
        if (instance.gameObject.activeSelf)
        {
            if (states.ContainsKey(target))
            {
                if (current != null)
                    current.Exit();

                current = states[target];
                current.Enter();

                //Hide other uis
                if (target != UiC.eState.idle)
                {
                    // The idle module can stay visible on top of others, so it is exited whenever
                    // any other state becomes current.
                    UiC uc;
                    if (states.TryGetValue(UiC.eState.idle, out uc))
                    {
                        if (uc.isActive)
                            uc.Exit();
                    }
                }
            }
        }
        else
        {
            if (states.ContainsKey(target))
            {
                current = states[target];
            }
        }
    }

    //------------------------------------------------------------------------//
    // GETTERS																																//
    //------------------------------------------------------------------------//
    public static new Camera camera { get { return instance.camWorldChromecast; } }

    public static UiC_settingsPlayers settingsPlayers { get { return Get<UiC_settingsPlayers>(UiC.eState.settingsPlayers); } }
    public static UiC_settingsMap settingsMap { get { return Get<UiC_settingsMap>(UiC.eState.settingsMap); } }
    public static UiC_game game { get { return Get<UiC_game>(UiC.eState.game); } }
    public static UiC_gameEnd gameEnd { get { return Get<UiC_gameEnd>(UiC.eState.gameEnd); } }

    /// <summary>
    /// Returns null and logs when the state was never registered; the cast throws if the registered
    /// module is not of type T.
    /// </summary>
    private static T Get<T>(UiC.eState state) where T : UiC
    {
        if (states.ContainsKey(state))
            return (T)states[state];
        Debug.Log("Error: Chromecast ui state '" + state + "' can not be found");
        return null;
    }

    //------------------------------------------------------------------------//
    // RTT CAST																																//
    //------------------------------------------------------------------------//
    public static void Setup_Cast()
    {
        // The phone canvas comes from UiManager and the cast canvas from this object; both are
        // configured only when a cast manager exists.
        Canvas canvasPlugin = UiManager.instance.GetComponent<Canvas>();
        Canvas canvasWorld = instance.GetComponent<Canvas>();

        if (instance.castRemoteDisplayManager != null)
        {
            SetupRttCamera(false, canvasPlugin, instance.camWorldMobile, null);
            // The cast canvas is hung in world space in front of camWorldChromecast, not on the
            // plugin camera itself.
            SetupRttCamera(true, canvasWorld, instance.castRemoteDisplayManager.RemoteDisplayCamera, instance.camWorldChromecast);
        }

        instance.camWorldChromecast.backgroundColor = ToolsColor.HexToColor_24bit("2b2826");
        instance.camWorldMobile.backgroundColor = ToolsColor.HexToColor_24bit("2b2826");
        // Deactivated first so that Enable or Disable below starts from a known state; the cast UI
        // shows at startup only in the editor with showChromecastInEditor set.
        instance.gameObject.SetActive(false);

        if (instance.showChromecastInEditor && Application.isEditor)
            Enable();
        else
            Disable();
    }

    void OnApplicationFocus(bool focus)
    {
        if (string.IsNullOrEmpty(lastConnectedDeviceId))
            return;

        if (focus)
        {
            // Only reconnects after an absence of more than 3 seconds. If focus is gained with no
            // prior loss, loseFocusTime is still the default DateTime, so the gap counts as large.
            if ((DateTime.UtcNow - loseFocusTime).TotalSeconds > 3)
            {
                if (instance != null && instance.castRemoteDisplayManager)
                {
                    if (!instance.castRemoteDisplayManager.isActiveAndEnabled)
                    {
                        Connect(lastConnectedDeviceId);
                    }
                }
            }
        }
        else
        {
            loseFocusTime = DateTime.UtcNow;
        }

        // Runs on every focus change, so a pending connect flag never survives a trip to the
        // background.
        Settings.attemptingToConnectToCC = false;
    }

    void OnApplicationQuit()
    {
        Settings.attemptingToConnectToCC = false;
    }

    void Update()
    {
        if (string.IsNullOrEmpty(lastConnectedDeviceId))
            return;

        // Any reachability other than ReachableViaLocalAreaNetwork, including mobile data, counts
        // as a drop-out.
        if (!wifiDroppedOut && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            wifiDroppedOut = true;
        }
        else if (wifiDroppedOut && Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            wifiDroppedOut = false;
            // Restarts the idle clock so the 5-minute timeout is not hit right after Wi-Fi
            // recovers; the reconnect itself waits 1 second through a DOTween delayed call.
            lastIdleTime = Time.unscaledTime;

            DOVirtual.DelayedCall(1, () =>
            {
                Connect(lastConnectedDeviceId);
            });
        }

        if (!wifiDroppedOut)
        {
            // Paused: only the 20-minute pause timeout applies. Touches do not refresh the idle
            // clock while paused, and the idle timeout is skipped.
            if (pauseStartTime < Time.unscaledTime)
            {
                if (Time.unscaledTime - pauseStartTime > /*20 min*/ 1200)
                {
                    // Reset before disconnecting so the timeout fires only once.
                    pauseStartTime = float.MaxValue;
                    Disconnect();
                }
            }
            else if (Input.touchCount > 0)
            {
                lastIdleTime = Time.unscaledTime;
            }
            else if (Time.unscaledTime - lastIdleTime > /*5 min*/ 300)
            {
                // Setting MaxValue stops repeated disconnects until something calls ResetIdleTime
                // or a session starts again.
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

    /// <summary>
    /// isChrome false puts the canvas in screen-space-camera mode on the given camera and mutes
    /// that camera's AudioListener (Disable turns it back on). isChrome true parents the canvas to
    /// cameraWorld as a 1280x720 world-space panel 64 units ahead.
    /// </summary>
    private static void SetupRttCamera(bool isChrome, Canvas canvas, Camera cameraPlugin, Camera cameraWorld)
    {
        canvas.planeDistance = 64;

        if (isChrome == false)
        {
            if (cameraPlugin.gameObject.GetComponent<AudioListener>() != null)
                cameraPlugin.gameObject.GetComponent<AudioListener>().enabled = false;

            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = cameraPlugin;
        }
        else
        {
            int rttWidth = 1280;
            int rttHeight = 720;

            int layerRtt = LayerMask.NameToLayer("rttB");

            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = cameraWorld;
            // worldPositionStays is true here, but the local scale, rotation and position set
            // right after override it.
            canvas.transform.SetParent(cameraWorld.transform, true);
            canvas.transform.localScale = Vector3.one * .1028233f;
            canvas.transform.localRotation = Quaternion.identity;
            canvas.transform.localPosition = Vector3.forward * 64;

            (canvas.transform as RectTransform).sizeDelta = new Vector2(rttWidth, rttHeight);
        }
    }

    //------------------------------------------------------------------------//
    // SWITCH TO CC MODE																											//
    //------------------------------------------------------------------------//
    public static bool isEnabled
    {
        get
        {
            return instance.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Activates the cast-side cameras before this object, and only when a cast manager exists;
    /// activating this object does not enter current on its own.
    /// </summary>
    private static void Enable()
    {
        if (instance.castRemoteDisplayManager != null)
        {
            Camera camCast = instance.castRemoteDisplayManager.RemoteDisplayCamera;

            instance.camWorldChromecast.gameObject.SetActive(true);

            camCast.gameObject.SetActive(true);
            camCast.enabled = true;
        }

        instance.gameObject.SetActive(true);
    }

    private static void Disable()
    {
        instance.camWorldChromecast.gameObject.SetActive(false);
        // Restores the phone camera's audio listener, which SetupRttCamera disabled for the mobile
        // camera.
        instance.camWorldMobile.GetComponent<AudioListener>().enabled = true;

        if (instance.castRemoteDisplayManager != null)
        {
            instance.castRemoteDisplayManager.RemoteDisplayCamera.gameObject.SetActive(false);
            instance.castRemoteDisplayManager.RemoteDisplayCamera.enabled = false;
        }

        instance.gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------//
    // CONNECTION																														//
    //------------------------------------------------------------------------//
    public static void Connect(string deviceId)
    {
        // Runs immediately on request; success is only known later, when
        // OnRemoteDisplaySessionStart fires.
        Debug.Log("CONNECTED");

        // Cleared until the plugin confirms the session, so isConnected reads false while
        // isConnecting is true.
        isPluginSessionActive = false;

        if (!isEnabled)
            Enable();

        instance.castRemoteDisplayManager.SelectCastDevice(deviceId);

        lastConnectedDeviceId = deviceId;
        isConnecting = true;

        // Keeps Settings.attemptingToConnectToCC raised for a few seconds after the request.
        IChromecastConnectedProperly = Main.CoroutineStart(ChromecastConnectedProperly());

        // Now that the object is active, this really enters the remembered module, or idle on a
        // first connect.
        if (current != null)
            Goto(current.state);
        else
            Goto(UiC.eState.idle);

        Data.achievements.a_playChromecastGame.IncrementAchievement(1, true);

        if (UiManager.current != null)
            UiManager.current.ChromecastConnected();

        DAudio.OnChromecastChange();
    }

    /// <summary>
    /// Waits 3 seconds, then one more frame if no finger is down (yield return 0 waits a frame),
    /// then clears the connect flag.
    /// </summary>
    static IEnumerator ChromecastConnectedProperly()
    {
        Settings.attemptingToConnectToCC = true;
        yield return new WaitForSeconds(3f);
        if (Input.touchCount == 0)
            yield return 0;

        Settings.attemptingToConnectToCC = false;
    }

    public static void Disconnect()
    {
        // Goto runs before Disable so that idle is entered while the object is still active.
        Goto(UiC.eState.idle);
        Disable();

        // An empty id stops Update and OnApplicationFocus from reconnecting to this device.
        lastConnectedDeviceId = string.Empty;
        instance.castRemoteDisplayManager.StopRemoteDisplaySession();

        Settings.attemptingToConnectToCC = false;
        // Stops the grace coroutine so it cannot outlive the disconnect; the flag has just been
        // cleared above.
        if (IChromecastConnectedProperly != null)
            Main.CoroutineStop(IChromecastConnectedProperly);

        DAudio.OnChromecastChange();
    }

    public static System.Collections.Generic.IList<CastDevice> castDevices { get { return instance.castRemoteDisplayManager.GetCastDevices(); } }
    public static bool isConnected { get { return isPluginSessionActive; } }
    public static bool isConnecting { get; private set; }
    /// <summary>
    /// Prefers the device whose id matches the manager's selected device and falls back to the
    /// first listed one. With a null or empty device list, reading this property calls Disconnect
    /// and returns null.
    /// </summary>
    public static CastDevice castConnected
    {
        get
        {
            if (castDevices != null && castDevices.Count > 0)
            {
                foreach (CastDevice device in castDevices)
                {
                    if (device.DeviceId == instance.castRemoteDisplayManager.GetSelectedCastDevice().DeviceId)
                    {
                        return device;
                    }
                }
                return castDevices[0];
            }
            else
            {
                Disconnect();
                return null;
            }
        }
    }

    //------------------------------------------------------------------------//
    // DETECTING CC COVERING UI																						//
    //------------------------------------------------------------------------//
    public static bool GetHit(Vector3 pos)
    {
        // Get all buttons, loop through them to check if screenpos collides with
        // their rect transform, return true if it does.
        Button[] buttons = instance.gameObject.GetComponentsInChildren<Button>();
        // Only active children are returned by GetComponentsInChildren here, so hidden controls
        // never count as hits; the first overlap found returns true.
        foreach (Button button in buttons)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(button.transform as RectTransform, pos))
            {
                return true;
            }
        }

        // Get all sliders, loop through them to check if screenpos collides with
        // their rect transform, return true if it does.
        Slider[] sliders = instance.gameObject.GetComponentsInChildren<Slider>();
        foreach (Slider slider in sliders)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(slider.transform as RectTransform, pos))
            {
                return true;
            }
        }

        // Get all soft touch invoking canvas groups (popups), loop through them to check
        // if screenpos collides with their rect transform, return true if it does.
        CanvasGroup[] canvGroups = instance.gameObject.GetComponentsInChildren<CanvasGroup>();
        foreach (CanvasGroup canvGroup in canvGroups)
        {
            // The current module's own CanvasGroup is skipped, so its full-panel group does not
            // count as a hit; this needs current to be non-null.
            if (canvGroup != null && canvGroup.gameObject != null && canvGroup.gameObject != current.gameObject)
            {
                if (canvGroup.blocksRaycasts && RectTransformUtility.RectangleContainsScreenPoint(canvGroup.transform as RectTransform, pos))
                {
                    return true;
                }
            }
        }

        // None of the elements was overlapping with captured touch
        return false;
    }

    //------------------------------------------------------------------------//
    // DATA CALLBACKS																												//
    //------------------------------------------------------------------------//
    public void OnCastDevicesUpdated(CastRemoteDisplayManager manager)
    {
        UiManager.overlay.popup.content_castDevices.OnUpdateDevices(castDevices);
    }

    public void OnRemoteDisplaySessionStart(CastRemoteDisplayManager manager)
    {
        Debug.Log("CC Session Start");

        // Set before the pause texture is refreshed, because a language change while disconnected
        // makes SetPauseTexture rebuild it.
        isPluginSessionActive = true;
        isConnecting = false;

        // Starts the 5-minute idle countdown from the moment the session is confirmed.
        lastIdleTime = Time.unscaledTime;

        SetPauseTexture();
    }

    public void OnRemoteDisplaySessionEnd(CastRemoteDisplayManager manager)
    {
        Debug.Log("CC Session End");

        isPluginSessionActive = false;
        isConnecting = false;

        // Refreshes the device popup so it reflects that the session ended.
        UiManager.overlay.popup.content_castDevices.OnUpdateDevices(castDevices);

        Settings.attemptingToConnectToCC = false;
    }

    public void OnCastError(CastRemoteDisplayManager manager)
    {
        isConnecting = false;

        Settings.attemptingToConnectToCC = false;

        // A null error and Success are both ignored. The two known platform problems open an
        // attention popup with the reconnect hint hidden, and any other code opens an error popup
        // and is logged.
        CastError error = manager.GetLastError();

        if (error == null || error.ErrorCode == CastErrorCode.Success)
        {
            // No error, OK.
        }
        else if (error.ErrorCode == CastErrorCode.OperatingSystemNotSupported)
        {
            PopupContent_noCastDevices.showReconnectText = false;
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castBadOSVersion);
        }
        else if (error.ErrorCode == CastErrorCode.ServicesUpdateNeeded)
        {
            PopupContent_noCastDevices.showReconnectText = false;
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, false, null, PopupContent.eContent.noCastDevices, Data.copy.popup_castGooglePlayUpdate);
        }
        else
        {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, false, false, null, Data.copy.popup_castUnknownError, error.ErrorCode, error.Message);
            Debug.LogError("CAST ERROR: " + System.Enum.GetName(typeof(CastErrorCode), error.ErrorCode) + " " + error.Message);
        }
    }

    //------------------------------------------------------------------------//
    // UI OPTIONS                                                             //
    //------------------------------------------------------------------------//
    public static void SetScreenInset(float inset)
    {
        // Stored first so later module setup and restarts use the same inset.
        Settings.CCInsetAmount = inset;

        RectTransform rt = null;

        foreach (var item in states)
        {
            rt = item.Value.GetComponent<RectTransform>();

            rt.left(UiTools.SAFEZONE_INSET_CC);
            // Offsets scale linearly with inset: with inset 0.5 each side becomes a quarter of
            // SNAP_WIDTH or SNAP_HEIGHT, and with inset 0 all four collapse to zero.
            rt.SetRect((-UiTools.SNAP_WIDTH / 2) * inset, UiTools.SNAP_WIDTH / 2 * inset, (UiTools.SNAP_HEIGHT / 2) * inset, UiTools.SNAP_HEIGHT / 2 * inset);
        }
    }

    //------------------------------------------------------------------------//
    // TEXTURE																								                          //
    //------------------------------------------------------------------------//
    void SetPauseTexture()
    {
        // The assignment at the end runs on every call, even when the cached texture is reused.
        if (pauseTexture == null || Settings.language != languageTexture)
        {
            //LOAD RESOURCES
            Texture2D[] textures = new Texture2D[]
            {
                Resources.Load<Texture2D>("ChromecastPaused/CCPaused_bg"),
                Resources.Load<Texture2D>("ChromecastPaused/CCPaused_" + Enum.GetName(typeof(DTranslation.eLanguage), Settings.language))
            };

            //CREATE RENDER TEXTURE
            GameObject[] quads = new GameObject[2];

            // Both dimensions use the background's width, so the result is square whatever the
            // background's height.
            pauseTexture = new Texture2D(textures[0].width, textures[0].width, TextureFormat.RGB24, false);

            for (int i = 0; i < textures.Length; i++)
            {
                Texture texture = textures[i];

                quads[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
                quads[i].name = "ccQuadRenderTexture" + i;
                // The overlay sits 0.1 units nearer the camera and 0.33 units lower, so with the
                // transparent shader it draws over the background.
                quads[i].transform.position = Vector3.zero + Vector3.back * i * 0.1f;

                if (i == 1)
                    quads[i].transform.position += Vector3.down * 0.33f;

                // Scale is relative to the background: the background gets (1,1,1), and a 512x128
                // overlay on a 1024x1024 background would get (0.5, 0.125).
                quads[i].transform.localScale = new Vector3(texture.width / (float)textures[0].width, texture.height / (float)textures[0].height, 1);

                MeshRenderer meshRenderer = quads[i].GetComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
                meshRenderer.sharedMaterial.mainTexture = texture;
            }

            GameObject cameraGoRound = new GameObject();
            cameraGoRound.name = "ccQuadRenderCamera";
            // The camera at z -0.5 with size 0.5 frames the unit quad exactly; its 0 to 1 clip
            // range covers both quads, at distances 0.5 and 0.4.
            cameraGoRound.transform.position = Vector3.zero + Vector3.back * .5f;

            Camera cam = cameraGoRound.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = .5f;
            cam.nearClipPlane = 0f;
            cam.farClipPlane = 1f;

            RenderTexture rt = new RenderTexture(pauseTexture.width, pauseTexture.height, 24);

            cam.targetTexture = rt;
            // Render draws right away, so the quads can be destroyed in the same call once the
            // pixels have been read.
            cam.Render();

            RenderTexture.active = rt;
            // ReadPixels copies from the active RenderTexture, so it must be set as active first;
            // Apply then uploads the CPU copy.
            pauseTexture.ReadPixels(new Rect(0, 0, pauseTexture.width, pauseTexture.height), 0, 0);
            pauseTexture.Apply();

            // Unbinding restores normal rendering for other cameras and code that read
            // RenderTexture.active.
            cam.targetTexture = null;
            RenderTexture.active = null;

            foreach (GameObject go in quads)
            {
                Destroy(go);
            }

            Destroy(cameraGoRound);

            foreach (Texture2D texture in textures)
            {
                // The source assets are unloaded because only the composited copy is kept.
                Resources.UnloadAsset(texture);
            }

            // Recorded so the texture is rebuilt only when the language changes again.
            languageTexture = Settings.language;
        }

        castRemoteDisplayManager.RemoteDisplayPausedTexture = pauseTexture;
    }
}
