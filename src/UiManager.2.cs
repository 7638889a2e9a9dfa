/*
 * Keeps a registry of screen states found under this canvas and switches between them with a black
 * fade and a back-history list. It routes the Escape key to popups, tooltips, trays or the current
 * screen, and rescales the canvas to the device's physical screen height. Init must run after
 * Awake has set instance: it fills the state dictionary, hides every screen except background,
 * debug and overlay, and builds the fade image. Goto filters repeated or blocked requests and
 * starts IGoto as a coroutine, stopping any earlier one. Back pops the history and calls Goto
 * without recording history.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[RequireComponent( typeof(GraphicRaycaster) )]
[RequireComponent( typeof(CanvasScaler) )]
[RequireComponent( typeof(Canvas) )]
[RequireComponent( typeof(RectTransform) )]
public class UiManager : MonoBehaviour
{ //////////////////////////////
	/// <summary>
	/// Set in Awake; width, height, Init and IGoto all read it, and Update_DpiScale waits until it
	/// is set.
	/// </summary>
	public static UiManager instance;

	/// <summary>
	/// Current reference height divided by 960, so it runs from 1 to 1.25 as the reference height
	/// goes from 960 to 1200.
	/// </summary>
	public static float uiScale;
	/// <summary>
	/// Invoked by Update_DpiScale each time it recomputes uiScale, which happens only when the
	/// screen height changes.
	/// </summary>
	public static Action uiScaleChanged;

	/// <summary>
	/// Full-screen black image created by Init and faded in and out by IGoto, so Init must run
	/// before any Goto.
	/// </summary>
	public static Image imgFade;

	//////////////////////////////
	// This dictionary has all the available states for the Ui.
	static Dictionary<Ui.eState, Ui> states = new Dictionary<Ui.eState, Ui>();

	// This is the current state being displayed
	public static Ui current = null;

	// Last ui state before currentState
	// It is used when goBack() is called
	public static Ui.eState last = Ui.eState.loading;

	// List with all the states that have gone 
	static List<Ui> listPrevious = new List<Ui>();

	// Flag that tells if a transition is currently active
	public static bool IsTransitioning { get; private set; }

	/// <summary>
	/// Real time at which the latest IGoto started; Escape presses within 0.75 seconds of it are
	/// ignored.
	/// </summary>
	static float timeLastGoto = 0;

	//////////////////////////////
	// We have this so we can detect a change in resolution
	static int lastScreenHeight = 0;

	//////////////////////////////
	public static Ui previous
	{
		// Index 0 is the most recently left screen, because IGoto inserts every history entry at
		// the front.
		get
		{
			if( listPrevious.Count > 0 )
			{
				return listPrevious[0];
			}

			return null;
		}
	}

	/// <summary>
	/// Canvas size in canvas units, read from the sizeDelta of the instance's RectTransform.
	/// </summary>
	public static float width
	{
		get
		{
			return ((RectTransform)instance.transform).sizeDelta.x;
		}
	}

	public static float height
	{
		get
		{
			return ((RectTransform)instance.transform).sizeDelta.y;
		}
	}

	public static float dpi
	{
		get
		{
			// Falls back to a fixed value in the editor and whenever the platform reports 0, so
			// Update_DpiScale never divides by zero.
			if( Application.isEditor ||
				Screen.dpi == 0 )
			{
				return 108.679245f;
			}

			return Screen.dpi;
		}
	}

	//////////////////////////////
	// This flag allows or denies use of Back button
	public static bool backButtonEnabled = true;

	void Awake()
	{
		instance = this;
	}

	//////////////////////////////
	void Update()
	{
		Update_DpiScale();

		Update_BackButton();
	}

	/// <summary>
	/// Handles an Escape press in priority order. It first returns without doing anything if the
	/// back button is disabled, a Goto started within 0.75 s, a fade is running, or the spinner is
	/// open outside automatch. After that an open popup is skipped, then an open tooltip is closed,
	/// then a closable tray is closed. Only if none of these applies does the current screen get
	/// AndroidBackButton.
	/// </summary>
	void Update_BackButton()
	{
		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			if( backButtonEnabled == false )
			{
				return;
			}

			if( Time.realtimeSinceStartup - timeLastGoto <= 0.75f )
			{
				return;
			}

			if( IsTransitioning )
			{
				return;
			}

			if( overlay.spinner.IsOpen == true)
			{
				if (current.state != Ui.eState.multiplayerAutomatch)
				{
					return;
				}
			}

			//first, let's check if there is a popup currently open
			if( overlay.popup.isOpen )
			{
				overlay.popup.OnClickSkip();
				return;
			}

            //second, check if there is a tooltip currently open
            if (overlay.tooltip.isOpen)
            {
                // A tooltip open for 0.15 s or less still consumes the press but stays open.
                if (overlay.tooltip.timeOpen > 0.15f)
                {
                    overlay.tooltip.Close();
                }
                return;
            }
			// While the get-ready announcement is showing, the press is dropped entirely and never
			// reaches the tray or screen handling below.
			if(current.currentTray == Ui_BaseTray.eTray.gameAnnouncement && game.announcement.currentCall!=null)
			{
				if((Ui_RiskScriptedAnnoucement.eType)game.announcement.currentCall.type== Ui_RiskScriptedAnnoucement.eType.getReady)
				{
					Debug.Log("Ignore Get Ready call on ExitPopup");
					return;
				}
			}
			// Trays in this list are left to the current screen's own AndroidBackButton; any other
			// open tray is closed and consumes the press.
			if( current.currentTray != Ui_BaseTray.eTray.none &&
				current.currentTray != Ui_BaseTray.eTray.gameStatus &&
				current.currentTray != Ui_BaseTray.eTray.gameAnnouncement &&
				current.currentTray != Ui_BaseTray.eTray.gameAttackTray &&
                current.currentTray != Ui_BaseTray.eTray.gamePause &&
                current.currentTray != Ui_BaseTray.eTray.endFriends
				)
			{
				current.CloseTray( current.currentTray );
				return;
			}

			//finally, let the current state deal with the event
			current.AndroidBackButton();
		}
	}

	/// <summary>
	/// Calls Init on each child Ui, inactive ones included. The first Ui per state is registered,
	/// later duplicates are logged and ignored, and ones with the unknown state are deactivated.
	/// Run it once: a second call would log every state as a duplicate.
	/// </summary>
	public static void Init()
	{
		Ui.eState[] excludeShowStates = new Ui.eState[] { Ui.eState.background, Ui.eState.debug, Ui.eState.overlay  };
		
		Ui[] uis = instance.gameObject.GetComponentsInChildren<Ui>( true );
		if( uis.Length == 0)
		{
			Debug.Log("Can't find Any Ui states in this gameObject!! "+ instance.gameObject.name );
			return;
		}
		
		foreach( Ui ui in uis )
		{
			ui.Init();
			
			if( states.ContainsKey( ui.state ) == false )
			{
				if( ui.state == Ui.eState.unkown ) 
				{
					ui.gameObject.SetActive(false);
				}
				else 
				{
					states.Add( ui.state, ui );
				}
			}
			else
			{
				Debug.LogError( "UiManager: We are trying to add '"+ui.state.ToString()+"' twice" );
			}
		}
		
		foreach( Ui ui in uis)
		{
			// Every Ui whose state is not background, debug or overlay is exited here, duplicates
			// and unknown ones included.
			if( Array.IndexOf( excludeShowStates, ui.state ) == -1 )
			{
				ui.Exit( Ui.eState.debug, true );
			}
		}

		//add a blackimage
		imgFade = (new GameObject( "fade" )).AddComponent<Image>();
		imgFade.gameObject.transform.SetParent( instance.gameObject.transform );
		imgFade.rectTransform.anchorMin = Vector2.zero;
		imgFade.rectTransform.anchorMax = Vector2.one;
		// Offsets of 5 units past each edge make the stretched image overhang the canvas on all
		// sides.
		imgFade.rectTransform.offsetMin = Vector2.one * -5f;
		imgFade.rectTransform.offsetMax = Vector2.one * 5f;
		imgFade.transform.localScale = Vector3.one;
		imgFade.color = Color.black;
		imgFade.sprite = Assets.Get<Sprite>( "white" );

		// A separate Canvas with overrideSorting and sortingOrder 2 lets the fade sort above
		// canvases with a lower order.
		Canvas canvas = imgFade.gameObject.AddComponent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingOrder = 2;

		SetUiGameObjectActive( imgFade.gameObject, false );
		// The fade stays hidden until IGoto shows it, and the overlay is moved to the last sibling
		// position so it comes after the other screens in hierarchy order.
		overlay.gameObject.transform.SetAsLastSibling();

		//calculate dpi scale
		Update_DpiScale();

		//update screen insets
		SetScreenInset( Settings.CCInsetAmount );

	}

	/// <summary>
	/// Maps the physical screen height linearly from 3.25–7.5 inches onto a reference height of
	/// 960–1200, with the width fixed at 1280. Example: 1536 px at 264 dpi is about 5.82 in, so t ≈
	/// (5.82 − 3.25) / 4.25 ≈ 0.60, height ≈ 960 + 0.60·240 ≈ 1105, and uiScale ≈ 1.15. Smaller
	/// screens clamp to 960 (uiScale 1) and larger ones to 1200 (uiScale 1.25).
	/// </summary>
	static void Update_DpiScale()
	{
		// Recomputes only when the pixel height changes and only once instance exists;
		// lastScreenHeight starts at 0, so the first call after Awake always computes.
		if( Screen.height != lastScreenHeight && instance != null )
		{
			float minInches = 3.25f;
			float maxInches = 7.5f; // iPad3 screen inch size

			float minSize = 960F;
			float maxSize = 1200F;

			float inches = Screen.height / dpi;
			float t = Mathf.Clamp( (inches - minInches) / (maxInches - minInches), 0, 1 );
			float height = t * (maxSize - minSize) + minSize;

			instance.GetComponent<CanvasScaler>().referenceResolution = new Vector2( 1280, height );
			lastScreenHeight = Screen.height;

			uiScale = height / 960F;
			if( uiScaleChanged != null )
			{
				uiScaleChanged();
			}
		}
	}
	
	/// <summary>
	/// Goto returns at once when its target equals the last recorded target (the previous call's
	/// target, or tokensRestored after a redirect), even if that screen has since been left.
	/// </summary>
	public static void Goto( Ui.eState target, bool isHistory = true, bool doFade = true )
	{
		if( lastTargetCall == target )
		{
			return;
		}
		lastTargetCall = target;


		// While the update-required screen is current, every request is dropped, but
		// lastTargetCall has already been updated above.
		if( current != null && current.state == Ui.eState.updateRequired )
		{
			return;
		}
		// Background and overlay must already be registered by Init.
		if( background == null || overlay == null )
		{
			return;
		}
		if( current != null &&
			current.state == target )
		{
			return;
		}

		// Only one IGoto runs at a time: any pending one is stopped before the new one starts
		// through Main.
		if( lastGotoCaroutine != null )
		{
			Main.CoroutineStop( lastGotoCaroutine );
			lastGotoCaroutine = null;
		}
		lastGotoCaroutine = IGoto( target, isHistory, doFade );
		Main.CoroutineStart( lastGotoCaroutine );
	}

	static  Ui.eState lastTargetCall = Ui.eState.unkown;
	static IEnumerator lastGotoCaroutine = null;



	/// <summary>
	/// Fades to black over 0.1 s of real time, then exits the current screen (and the overlay if
	/// that screen shows tokens) and records history. It then shows or hides the background, enters
	/// the overlay and the target, waits 0.05 s, fades out and hides the fade image. With doFade
	/// false the swap happens with no waits and IsTransitioning stays false.
	/// </summary>
	public static IEnumerator IGoto( Ui.eState target, bool isHistory, bool doFade )
	{
		float timeFade = doFade ? 0.1f : 0;

		IsTransitioning = false;

		timeLastGoto = Time.realtimeSinceStartup;

		SetUiGameObjectActive( imgFade.gameObject, true );
		imgFade.color = new Color( 0,0,0,0 );

		if( doFade )
		{
			IsTransitioning = true;
			imgFade.DOFade( 1, timeFade );
			yield return instance.StartCoroutine( ToolsCoroutine.WaitForRealSeconds( timeFade ) );
		}

		if( current != null )
		{
			current.Exit( target, true );
			if( current.showTokens )
			{
				overlay.Exit( target, true );
			}

			// If state is not the same
			if( current != states[ target ] )
			{
				last = current.state;

				// If we have to go back to the last state
				if( isHistory )
				{
					listPrevious.Insert( 0, current );
					
					// we don't want the list to be too big
					// but having 20 should be okay i guess
					if( listPrevious.Count > 20 )
					{
						listPrevious.RemoveRange( 20, listPrevious.Count - 20 );
					}
				}
			}
		}

		//force to go to tokens restored screen, if user doesnt have the paid version
		if(!RiskUser.IsPremium && Settings.goToTokensRestored)
		{
			if( target != Ui.eState.tokensRestored && 
				target != Ui.eState.loading &&
				target != Ui.eState.settingsPlayers &&
				target != Ui.eState.game &&
				target != Ui.eState.gameEnd &&
				target != Ui.eState.multiplayerGames &&
				target != Ui.eState.game &&
				target != Ui.eState.settingsPlayers )
			{
				last = target;
				listPrevious.Insert( 0, Get<Ui>( target ) );
				target = Ui.eState.tokensRestored;
				lastTargetCall = target;

			}
		}

		// Background is hidden for the game, game end, player settings and settings screens, and
		// shown for all others.
		if( target == Ui.eState.game ||
			target == Ui.eState.gameEnd ||
			target == Ui.eState.settingsPlayers ||
			target == Ui.eState.settings )
		{
			background.Exit( Ui.eState.debug, false );
		}
		else
		{
			background.Enter();
		}

		overlay.Enter();

		// current changes only here, after the old screen has been exited.
		current = states[ target ];
		current.Enter();

		if( doFade )
		{
			yield return instance.StartCoroutine( ToolsCoroutine.WaitForRealSeconds( 0.05f) );
			// IsTransitioning clears only when the fade-out tween completes, so Escape stays
			// blocked for the whole transition.
			imgFade.DOFade( 0, timeFade ).OnComplete( () => {
				IsTransitioning = false;
				SetUiGameObjectActive( imgFade.gameObject, false );
			});
		}
		else
		{
			SetUiGameObjectActive( imgFade.gameObject, false );
		}
	}

	/// <summary>
	/// Pops the most recent history entry and goes there without recording history, so repeated
	/// calls walk down the list. The entry is removed even if Goto then ignores the request, for
	/// example when its state equals lastTargetCall.
	/// </summary>
	public static void Back()
	{
		// we need to goback if there are any items in the list
		if( listPrevious.Count > 0 )
		{
			Ui ui = listPrevious[0];
			listPrevious.RemoveAt( 0 );
			Goto( ui.state, false, true );
		}
	}

	//////////////////////////////
	public static Ui_background background
	{
		// These screen accessors all go through Get, so each stays null until Init registers its
		// state.
		get
		{
			return Get<Ui_background>( Ui.eState.background );
		}
	}

	public static Ui_home home
	{
		get
		{
			return Get<Ui_home>( Ui.eState.home );
		}
	}

    public static Ui_helpCenter helpCenter
    {
        get
        {
            return Get<Ui_helpCenter>(Ui.eState.helpCenter);
        }
    }

    public static Ui_game game
	{
		get
		{
			return Get<Ui_game>( Ui.eState.game );
		}
	}

	public static Ui_news news
	{
		get
		{
			return Get<Ui_news>( Ui.eState.news );
		}
	}
	
	public static Ui_gameEnd gameEnd
	{
		get
		{
			return Get<Ui_gameEnd>( Ui.eState.gameEnd );
		}
	}

	public static Ui_settingsPlayers settingsPlayers
	{
		get
		{
			return Get<Ui_settingsPlayers>( Ui.eState.settingsPlayers );
		}
	}

	public static Ui_settingsMap settingsMap
	{
		get
		{
			return Get<Ui_settingsMap>( Ui.eState.settingsMap );
		}
	}

	public static Ui_settings settings
	{
		get
		{
			return Get<Ui_settings>( Ui.eState.settings );
		}
	}

	public static Ui_overlay overlay
	{
		get
		{
			return Get<Ui_overlay>( Ui.eState.overlay );
		}
	}

    public static Ui_multiplayerGames multiplayerGames
    {
        get
        {
            return Get<Ui_multiplayerGames>(Ui.eState.multiplayerGames);
        }
    }

    public static Ui_multiplayerAutomatch multiplayerAutomatch
    {
        get
        {
            return Get<Ui_multiplayerAutomatch>(Ui.eState.multiplayerAutomatch);
        }
    }

    public static Ui_store store
	{
		get
		{
			return Get<Ui_store>( Ui.eState.store );
		}
	}

    //////////////////////////////
    static T Get<T>( Ui.eState state ) where T : Ui
	{
		// Returns null for an unregistered state; if the registered Ui is of another type, the
		// cast throws.
		if( states.ContainsKey( state ) )
		{
			return (T)states[state];
		}

		return null;
	}

	static Dictionary<GameObject, UiElementMatrix> uiGameObject_matrix = new Dictionary<GameObject, UiElementMatrix>();
	
    /// <summary>
    /// Reports whether a screen point falls on an interactive element of the current screen or the
    /// overlay. That means an active Button or any of its direct children, a Slider, or an active,
    /// raycast-blocking CanvasGroup other than the screen root whose Image, if it has one, is
    /// enabled.
    /// </summary>
    public static bool GetHit( Vector3 pos )
    {
        Ui[] allowHits = new Ui[] { current, overlay };
        foreach (Ui target in allowHits)
            
        {
            Button[] arr = target.gameObject.GetComponentsInChildren<Button>();
            foreach (Button a in arr)
            {
                if (a.gameObject.activeSelf == true)
                {
                    if (GetRectangleHit(a.transform, pos) == true)
                    {
                        return true;
                    }

                    foreach (Transform tr in a.transform)
                    {
                        if (GetRectangleHit(tr, pos) == true)
                        {
                            return true;
                        }
                    }
                }
            }

            Slider[] sliders = target.gameObject.GetComponentsInChildren<Slider>();
            foreach (Slider a in sliders)
            {
                if (GetRectangleHit(a.transform, pos) == true)
                {
                    return true;
                }
            }

            CanvasGroup[] canvasGroups = target.gameObject.GetComponentsInChildren<CanvasGroup>();
            foreach (CanvasGroup a in canvasGroups)
            {
                // A CanvasGroup without an Image counts as visible.
                bool hasImage = a.GetComponent<Image>() != null ? a.GetComponent<Image>().enabled : true;

                if (a.gameObject.activeSelf &&
                    hasImage &&
                    a.gameObject != target.gameObject &&
                    a.blocksRaycasts == true)
                {
                    if (GetRectangleHit(a.transform, pos) == true)
                    {
                        return true;
                    }
                }
            }

        }
        return false;
    }

	/// <summary>
	/// Converts the screen point through Camera.main into the rect's local space and tests it
	/// against the rect; tr must be a RectTransform or the cast throws.
	/// </summary>
	static bool GetRectangleHit( Transform tr, Vector3 posScreen )
	{
		RectTransform rectTransform = (RectTransform)tr;
		
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( rectTransform, new Vector2(posScreen.x, posScreen.y) , Camera.main, out localPos );
		
		return rectTransform.rect.Contains( localPos );
	}

	/// <summary>
	/// Visibility is set through a UiElementMatrix cached per GameObject, created on first use and
	/// reused on later calls.
	/// </summary>
	public static void SetUiGameObjectActive( GameObject go, bool isActive )
	{
		if( uiGameObject_matrix.ContainsKey( go ) == false )
		{
			uiGameObject_matrix.Add(go, new UiElementMatrix(go));
		}
		
		uiGameObject_matrix[ go ].isVisible = isActive;
	}

	public static void SetScreenInset( float inset )
    {
    }
}
