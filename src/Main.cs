/*
 * Acts as the app's single persistent MonoBehaviour. Awake stores the static instance, and the
 * static coroutine helpers and OpenUrl run through that instance, so they only work after Awake.
 * Start then brings up the game's subsystems in a fixed order. It also keeps a crash flag that is
 * set when the app starts and cleared on quit or when the app loses focus. OnGUI draws a debug
 * overlay showing build flags, FPS, the server path and a table of each player's status.
 */
using UnityEngine;
using System;
using System.Collections;


public class Main : MonoBehaviour
{	
	public static Main _instance;
	
	public enum LinkType
	{
		External,
		ExternalRalrelia,
		RalreliaAppStore
	}
	
	public Material mat;
	
	 /// <summary>
	 /// Holds the caller's callback for the single URL confirmation that can be pending; a second
	 /// OpenUrl call replaces it.
	 /// </summary>
	 Action<OverlayPopup.eResponse> OnLinkResponse;
	string _pendingUrl;
	float _deltaTime = 0.0f;
	GUIStyle _guiStyleDebug;
	Texture2D _guiStyleTexture;
	
	// Start and end of application.
	void Awake()
	{
		SetProperties();
	}

	void Start()
	{
		mat.shader = Shader.Find( "UI/Default Colour Overlay ETC1" );
		
		Initialize();
	}
		 
	void OnApplicationFocus( bool focus )
	{
		Settings.appRunning = focus;
	}
	
	void OnApplicationQuit()
	{
		Settings.appRunning = false;
	}
	
	void OnGUI()
	{
		CreateInfoGUI();
	}
		
	/// <summary>
	/// Returns the same enumerator it was given, so a caller can keep it and later pass it to
	/// CoroutineStop.
	/// </summary>
	public static IEnumerator CoroutineStart(IEnumerator routine)
	{
		if (routine == null)
		{
			Debug.LogError("Coroutine is null, can't start coroutine");
			return routine;
		}

		_instance.StartCoroutine(routine);
		return routine;
	}

	public static void CoroutineStop(IEnumerator routine)
	{
		if (routine == null)
		{
			return;
		}
		
		_instance.StopCoroutine(routine);
	}
	
	/// <summary>
	/// Unlike CoroutineStart, this returns Unity's Coroutine handle, which has to be stopped
	/// through StopRoutine.
	/// </summary>
	public static Coroutine StartRoutine(IEnumerator routine)
	{
		if (routine == null)
		{
			Debug.LogError("Coroutine is null, can't start coroutine");
			return null;
		}
		
		return _instance.StartCoroutine(routine);
	}
	
	public static void StopRoutine(Coroutine routine)
	{
		if(routine == null)
		{
			return;
		}
		
		_instance.StopCoroutine(routine);
	}
	

	/// <summary>
	/// Nothing opens right away: the URL and callback are stored, and a confirmation popup is shown
	/// whose text depends on linkType. The link opens only when OnConfirmOpenUrl gets a confirm
	/// response. A linkType with no matching text leaves copyData null, so no popup appears and the
	/// callback is never called.
	/// </summary>
	public static void OpenUrl( string url, LinkType linkType = LinkType.External, Action<OverlayPopup.eResponse> linkResponse = null )
	{
		_instance._pendingUrl = url;
		_instance.OnLinkResponse = linkResponse;
		
		DataTypes.Copy copyData = null;
		
		if ( linkType == LinkType.External )
		{
			copyData = Data.copy.ui_popup_externalLink;
		}
		else if ( linkType == LinkType.ExternalRalrelia )
		{
			copyData = Data.copy.ui_popup_ralreliaLink;
		}
		else if ( linkType == LinkType.RalreliaAppStore )
		{
			copyData = Data.copy.ui_popup_ralreliaApp;
		}
		
		if ( copyData != null )
		{
			UIManager.overlay.popup.Open( OverlayPopup.eType.attention, true, true, _instance.OnConfirmOpenUrl, copyData );
		}
	}

	// Private
	private void SetProperties()
	{
		_instance = this;
		_deltaTime = 0.0f;
		
		// FPS Meter GUI
		Color[] pix = new Color[] {Color.black};
		// A 1×1 black texture, used as the label background so the overlay text can be read over
		// the map.
		_guiStyleTexture = new Texture2D(1, 1);
		_guiStyleTexture.SetPixels(pix);
		_guiStyleTexture.Apply();
		
		// Android screen should not go to sleep.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}	

	/// <summary>
	/// Platform is set up first because the frame-rate choice below depends on it, and Settings are
	/// loaded before the appRunning flag is read further down.
	/// </summary>
	private void Initialize()
	{
		// Platform
		Platform.Initialize();
		
		// Load local settings.
		Settings.Init();

		// Game specific that helps with path finding during ai and maps.
		GameManager.Init();
		
		// Control how it renders.
		if ( Platform.isTvOS )
			Application.targetFrameRate = 60;
		else Application.targetFrameRate = -1;
		
		// Server
		Server.Init();

		NetworkManager.Init( "YOUR_PHOTON_APP_ID" );
		NetworkRisk.Init();
		
		// Tween shutdown.
		DG.Tweening.DOTween.Init(true, true, DG.Tweening.LogBehaviour.Verbose);
		// Preallocates room for 300 tweeners and 10 sequences.
		DG.Tweening.DOTween.SetTweensCapacity(300, 10);
		DG.Tweening.DOTween.Clear(true);
		// Tweens ignore Time.timeScale, so they keep running even when game time is slowed or
		// paused.
		DG.Tweening.DOTween.defaultTimeScaleIndependent = true;

		// Start the UIManager / Delegator
		UIManager.Init();
		
		// Cast Screens
		UIManagerCast.Init();
		
		// Map
		PackManager.Init();
		
		// Load welcome.
		UIManagerCast.Goto(BaseScreenCast.eState.idle);
		UIManager.Goto(BaseScreen.eState.loading, false, false);

        // IAP
        DIap.InitIapLocal();
        AutoOfferManager.Initialize();

        // cheat prevention stuff
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.onAlterationDetected = OnAlterationDetected;
        // The flag is cleared by OnApplicationQuit and on loss of focus. If it is still true after
        // Settings.Init, the previous run ended without either of those, and that is recorded as a
        // crash.
        if (Settings.appRunning == true)
        {
            Settings.hasAppCrashedEver = true;
        }
        Settings.appRunning = true;

        Debug.Log("Chromecast;RELEASE".Replace(';', '_') + "_" + "1.17.54.419");
        if (Settings.userID != -1)
        {
            GoogleAnalyticsV4.instance.SetUserIDOverride(Settings.userID.ToString());
        }
    }
	
	private void CreateInfoGUI()
	{
		if (Platform.isDevelopment || !Platform.isRelease)
        {      
            // Built lazily here because GUI.skin can only be used from inside OnGUI.
            if ( _guiStyleDebug == null )
            {
                // GUI Info
                _guiStyleDebug = new GUIStyle(GUI.skin.label);
                _guiStyleDebug.fontSize = 16;
                _guiStyleDebug.normal.background = _guiStyleTexture;
            }

            // Mouse y is measured from the bottom of the screen, so the overlay is hidden whenever
            // the pointer is in the top 40% of the screen.
            if (Input.mousePosition.y > Screen.height * 0.6f)
                return;
        }
		
		GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        
        // DEVELOPMENT
        if ( Platform.isDevelopment )
        {
            GUI.color = Color.white;
            GUILayout.Label(new GUIContent("1.17.54.419"), _guiStyleDebug, GUILayout.ExpandWidth(false));
            GUI.color = ToolsColor.HexToColor_24bit( "feff9a" );
            GUILayout.Label(new GUIContent(Application.bundleIdentifier), _guiStyleDebug, GUILayout.ExpandWidth(false));
            GUI.color = Color.red;
			GUILayout.Label(new GUIContent("#DEVELOPMENT"), _guiStyleDebug, GUILayout.ExpandWidth(false));
        }

        // RELEASE NON-OFFICIAL
		if ( !Platform.isRelease)
        {
            GUI.color = Color.green;
            GUILayout.Label(new GUIContent("NOT #RELEASE"), _guiStyleDebug, GUILayout.ExpandWidth(false));
        }

        // CHROMECAST NON-OFFICIAL
        if (!Platform.isRelease && Platform.isAndroid && !Platform.isChromecast)
        {
            GUI.color = Color.yellow;
            GUILayout.Label(new GUIContent("!#Chromecast"), _guiStyleDebug, GUILayout.ExpandWidth(false));
        }

        // RELEASE
        if ( Platform.isDevelopment )
        {
            if (Platform.isRelease)
            {
                GUI.color = Color.green;
                GUILayout.Label(new GUIContent("#RELEASE"), _guiStyleDebug, GUILayout.ExpandWidth(false));
            }
			
            // FPS
            if ( Time.timeScale >= 1f )
            {
                // An exponential moving average that moves 10% of the way toward each new frame
                // time. For example, 0.020 followed by a 0.030 frame gives 0.021, which is about
                // 47.6 fps, and the display is capped at 60.
                _deltaTime += ( Time.deltaTime - _deltaTime ) * 0.1f;
                float fps = Mathf.Min( 60f, 1f / _deltaTime );
                GUI.color = Color.yellow;
                GUILayout.Label(new GUIContent( string.Format( "({0:0.0} fps)", fps ) ), _guiStyleDebug, GUILayout.ExpandWidth(false));
            }

            // DEBUG SERVER
            GUI.color = ToolsColor.HexToColor_24bit( "ffffff" );
            GUILayout.Label(new GUIContent( Server.PATH ), _guiStyleDebug, GUILayout.ExpandWidth(false));
		}
		GUILayout.EndHorizontal();
		
		
		
		// Debug Whole System of Players
		if ( Platform.isDevelopment && GameManager.game != null )
		{

			if (UIManager.current.state == BaseScreen.eState.gameEnd || UIManager.current.state == BaseScreen.eState.game)
			{
				GUI.color = Color.white;
				GUILayout.BeginVertical();
				foreach (Player p in GameManager.players)
				{
					// Players without countries are skipped unless they are spectators.
					if (p.countriesOwn.Length == 0 && p.isSpectator == false)
						continue;

					GUILayout.BeginHorizontal();
					GUILayout.Label(p == GameManager.game.player ? " |> " : string.Empty, _guiStyleDebug, GUILayout.Width(26));
					string colorHex = ToolsColor.ColorToHex_24bit(p.color);
					// Unity rich-text color tag, so each name is drawn in its player's color.
					string text = "<color=#" + colorHex + ">" + p.name + "</color>";
					GUILayout.Label(text, _guiStyleDebug, GUILayout.Width(200));

					if (NetworkManager.isJoined)
					{
						if (p.isOnline && p.photonPlayer.isMasterClient)
							text = "Host";
						else text = string.Empty;
						GUILayout.Label(text, _guiStyleDebug, GUILayout.Width(64));
					}

					if (p.isDevice)
						text = "Device";
					else if (p.isAi)
						text = "Ai";
					else if (p.isOnline)
						text = "Remote";
					GUILayout.Label(text, _guiStyleDebug, GUILayout.Width(64));

					text = p.isSpectator ? "Spectator" : "Human";
					if (p.isAi)
						text = "AI: " + p.ai.difficulty.ToString();
					else if (p.IsAutomated)
						text = "Automated";

					GUILayout.Label(text, _guiStyleDebug, GUILayout.Width(110));

					if (!p.isAi && !p.isSpectator)
					{
						// Whole seconds shown. The second column compares game time passed against
						// the y component of the automation alert setting.
						float playerInactivity = Mathf.FloorToInt(p.TimeInactive);

						text = "Inactv:" + playerInactivity + " s";
						GUILayout.Label(text, _guiStyleDebug, GUILayout.Width(110));

						float executionTime = Config.multiplayerAutomateNormal_AlertExecute.y;
						text = "Time: " + Mathf.FloorToInt(GameManager.game.timePassed) + "s / " + Mathf.FloorToInt(executionTime) + "s";
						GUILayout.Label(text, _guiStyleDebug);
					}
					GUILayout.EndHorizontal();
				}
				GUILayout.EndVertical();
			}
		}
	}

    private void OnAlterationDetected()
    {
    }

    /// <summary>
    /// The forwarded callback gets every response, including ones that did not open the URL.
    /// </summary>
    private void OnConfirmOpenUrl( OverlayPopup.eResponse response )
	{
		if ( response == OverlayPopup.eResponse.confirm )
		{
			Application.OpenURL(_pendingUrl);
		}	
		
		if ( OnLinkResponse != null )
		{
			OnLinkResponse.Invoke( response );
		}
	}
}
