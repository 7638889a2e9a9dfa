/*
 * Runs screen navigation for the UI canvas. Init registers every child BaseScreen by its state and
 * exits all of them except background, debug and overlay. Goto then starts a single IGoto
 * coroutine, which fades a black image in, exits the current screen and pushes it onto a
 * newest-first history, enters the target with background and overlay, and fades back out. Back
 * pops that history, and Escape is routed through popups, tooltips and trays before reaching the
 * screen. Awake must set instance before Init runs, and Init must run before Goto.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using DG.Tweening;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasScaler))]
[RequireComponent(typeof(GraphicRaycaster))]
public class UIManager : MonoBehaviour
{
    public static UIManager instance;
	
	public static bool isDPISimulated = false;
	
	public static float uiScale;
	/// <summary>
	/// Raised after each recalculation in Update_DpiScale, once uiScale holds the new value.
	/// </summary>
	public static System.Action uiScaleChanged;
	
	private static Dictionary<BaseScreen.eState, BaseScreen> states = new Dictionary<BaseScreen.eState, BaseScreen> ();
	public static BaseScreen current = null;
	public static BaseScreen.eState last = BaseScreen.eState.loading;
	private static List<BaseScreen> listPrevious = new List<BaseScreen> ();
	/// <summary>
	/// Start time of the last transition in real seconds; the back key is ignored for 0.75 s after
	/// it.
	/// </summary>
	private static float timeLastGoto = 0f;

	public static bool IsTransitioning { get; private set; }
	private static int lastScreenHeight = 0;

    /// <summary>
    /// Last target passed to Goto, or the redirect target set in IGoto.
    /// </summary>
    private static BaseScreen.eState lastTargetCall = BaseScreen.eState.unkown;

    /// <summary>
    /// The pending transition; Goto stops it before starting another, so only one transition runs
    /// at a time.
    /// </summary>
    private static IEnumerator lastGotoCaroutine = null;

    public static bool backButtonEnabled = true;

    public static Image imgFade;

    private void Awake() {
        instance = this;
    }

    private void Update() {
		Update_DpiScale ();
		Update_BackButton ();
    }



    public static BaseScreen previous {
		get { 
			if (listPrevious.Count > 0) {
				return listPrevious [0];
			} else {
				return null;
			}
		}
	}

	public static void Init () {
		BaseScreen.eState[] noExitStates = new BaseScreen.eState[]{ BaseScreen.eState.background, BaseScreen.eState.debug, BaseScreen.eState.overlay };
		BaseScreen[] list = instance.gameObject.GetComponentsInChildren<BaseScreen> (true);
		if (list.Length == 0) {
			Debug.Log ("Can't find Any Ui states in this gameObject!! " + instance.gameObject.name);
			return;
		}
		for (int i = 0; i < list.Length; i++) {
			BaseScreen screen = list [i];
			screen.Init ();
			// Screens with the unkown state are deactivated and left unregistered. A second screen
			// with an already registered state is logged and skipped, so the first one found
			// stays.
			if (!states.ContainsKey (screen.state)) {
				if (screen.state == BaseScreen.eState.unkown) {
					screen.gameObject.SetActive (false);
				} else {
					states.Add (screen.state, screen);
				}
			} else {
				Debug.LogError ("UiManager: We are trying to add '" + screen.state.ToString () + "' twice");
			}
		}

		for (int i = 0; i < list.Length; i++) {
			BaseScreen screen = list [i];
			// Background, debug and overlay are left as they are; every other screen is exited
			// with debug as the target.
			if (Array.IndexOf (noExitStates, screen.state) == -1) {
				screen.Exit (BaseScreen.eState.debug, true);
			}
		}

		GameObject goFade = new GameObject ("fade");
		imgFade = goFade.AddComponent<Image>();
		goFade.gameObject.transform.SetParent(instance.gameObject.transform);
		imgFade.rectTransform.anchorMin = Vector2.zero;
		imgFade.rectTransform.anchorMax = Vector2.one;	
		// The image stretches over the whole canvas with 5 units of overhang on every side.
		imgFade.rectTransform.offsetMin = Vector2.one * -5f;
		imgFade.rectTransform.offsetMax = Vector2.one * 5f;
		goFade.transform.localScale = Vector3.one;
		imgFade.color = Color.black;
		imgFade.sprite = Assets.Get<Sprite>("white");
		var canvas = goFade.AddComponent<Canvas> ();
		canvas.overrideSorting = true;
		canvas.sortingOrder = 2;

		// Hidden through UiElementMatrix, so IGoto must show it the same way before each fade.
		SetUiGameObjectActive (goFade, false);

		overlay.gameObject.transform.SetAsLastSibling ();

		Update_DpiScale ();
		SetScreenInset (Settings.CCInsetAmount);
	}

	public static void Update_DpiScale( bool forceUpdate = false ) {
		// This reads as forceUpdate or (height changed and instance set). The reference height
		// rises linearly from 960 to 1200 as screen height grows from 3.25 to 7.5 inches, and is
		// clamped outside that range. Example: with the editor dpi, 600 px is about 5.52 inches,
		// which gives percent 0.534, a reference height of about 1088 and a uiScale of about
		// 1.134.
		if (forceUpdate || Screen.height != lastScreenHeight && instance != null) {
			float min = 3.25f;
			float max = 7.5f;
			float minRef = 960f;
			float maxRef = 1200f;

			float heightInch = Screen.height / dpi;
			float percent = Mathf.Clamp((heightInch - min) / (max - min), 0f, 1f);
			float heightRef = (percent * (maxRef - minRef) + minRef);
		
			instance.GetComponent<CanvasScaler> ().referenceResolution = new Vector2 (1280, heightRef);
			lastScreenHeight = Screen.height;
			uiScale = heightRef / minRef;
			if (uiScaleChanged != null) {
				uiScaleChanged ();
			}
		}
	}

	public static void Goto (BaseScreen.eState target, bool isHistory = true, bool doFade = true) {
        // lastTargetCall is recorded before the updateRequired and registration checks, so a
        // request those guards reject still blocks an identical retry.
        if (lastTargetCall == target) {
            return;
        }
        lastTargetCall = target;
		if (current != null && current.state == BaseScreen.eState.updateRequired) {
            return;
		}
		if (background == null || overlay == null) {
            return;
		}

		if (current != null && current.state == target) {
            return;
		}

        if (lastGotoCaroutine != null) {
            Main.CoroutineStop(lastGotoCaroutine);
            lastGotoCaroutine = null;
        }
        lastGotoCaroutine = IGoto(target, isHistory, doFade);
        Main.CoroutineStart(lastGotoCaroutine);
    }
    
    /// <summary>
    /// target must be a registered state, because states[target] is read directly.
    /// </summary>
    public static IEnumerator IGoto(BaseScreen.eState target, bool isHistory, bool doFade) {
        float timeFade = doFade ? 0.1f : 0f;
        // IsTransitioning is only set when fading; without a fade the coroutine never yields and
        // the switch happens in one step.
        IsTransitioning = false;
		timeLastGoto = Time.realtimeSinceStartup;
		SetUiGameObjectActive(imgFade.gameObject, true);
        // The image is shown fully transparent and faded to opaque black over 0.1 s before any
        // screen changes.
        imgFade.color = new Color(0f, 0f, 0f, 0f);
		if (doFade) {
			IsTransitioning = true;
	        imgFade.DOFade (1f, timeFade);
	        yield return instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeFade));
		}

        if (current != null) {
			current.Exit (target, true);
			// The overlay is exited along with screens that show tokens, and is re-entered below
			// for every target.
			if (current.showTokens) {
				overlay.Exit (target, true);
			}

			// Only a real change of screen is recorded. With isHistory false, as when called from
			// Back, last still updates but nothing is pushed. History is capped at 20 entries, so
			// a 21st push drops the oldest.
			if (current != states [target]) {
				last = current.state;
				if (isHistory) {
					listPrevious.Insert (0, current);
					if (listPrevious.Count > 20) {
						listPrevious.RemoveRange (20, listPrevious.Count - 20);
					}
				}
			}
		}

		// For non-premium users with goToTokensRestored set, most targets are diverted: the
		// requested screen is pushed onto history and stored in last, and tokensRestored is shown
		// instead, so Back from it leads to the original request.
		if (!RiskUser.IsPremium && Settings.goToTokensRestored && target != BaseScreen.eState.tokensRestored && target != BaseScreen.eState.loading && target != BaseScreen.eState.settingsPlayers
			&& target != BaseScreen.eState.game && target != BaseScreen.eState.gameEnd && target != BaseScreen.eState.multiplayerGames && target != BaseScreen.eState.game && target != BaseScreen.eState.settingsPlayers) {
			last = target;
			listPrevious.Insert (0, Get<BaseScreen> (target));
			target = BaseScreen.eState.tokensRestored;
			lastTargetCall = target;
		}
		// Background is hidden behind game, gameEnd, settingsPlayers and settings, and entered for
		// every other target.
		if (target == BaseScreen.eState.game || target == BaseScreen.eState.gameEnd || target == BaseScreen.eState.settingsPlayers || target == BaseScreen.eState.settings) {
			background.Exit (BaseScreen.eState.debug, false);
		} else {
			background.Enter ();
		}
		overlay.Enter ();
		current = states [target];
		current.Enter ();

		if (doFade) {
	        // After a 0.05 s pause, the fade runs out; once it reaches transparent,
	        // IsTransitioning is cleared and the image is hidden.
	        yield return instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.05f));

            imgFade.DOFade(0f, timeFade).OnComplete( () => {
                IsTransitioning = false;
                SetUiGameObjectActive (imgFade.gameObject, false);
            });
		} else {
            SetUiGameObjectActive (imgFade.gameObject, false);
		}
    }

	/// <summary>
	/// Pops the newest entry and goes there with a fade, without pushing the current screen; an
	/// empty history does nothing.
	/// </summary>
	public static void Back () {
		if (listPrevious.Count > 0) {
			BaseScreen previous = listPrevious [0];
			listPrevious.RemoveAt (0);
			Goto (previous.state, false);
		}
	}
		

	public static float width {
		get{ return instance.transform.GetComponent<RectTransform>().sizeDelta.x; }
	}

	public static float height {
		get{ return instance.transform.GetComponent<RectTransform>().sizeDelta.y; }
	}

	public static float dpi {
		get { 
			if (Application.isEditor || Screen.dpi == 0f) {
                if (Platform.isDevelopment && isDPISimulated) {
                    return 577f;
                } else {
                    //calibrated floor thing so it fits iPad. desktop scaling doesn't apply so it needs to be fixed
                    return 108.679245f;
                }
			} else {
				return Screen.dpi;
			}
		}
	}


	/// <summary>
	/// An Escape press is handled by the first case that applies. A disabled back key, the 0.75 s
	/// cooldown, a running transition, or an open spinner outside multiplayerAutomatch swallows it.
	/// Otherwise an open popup is skipped, an open tooltip is closed once it has been open over
	/// 0.15 s, and a getReady announcement blocks the press. If none of these apply, a closable
	/// tray is closed, or else the current screen handles it.
	/// </summary>
	void Update_BackButton() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
            if (backButtonEnabled == false) {
                return;
            }
			//cooldown after switching state
			if (Time.realtimeSinceStartup - timeLastGoto <= 0.75f) {
				return;
			}
			if (IsTransitioning) {
				return;
			}
			if (overlay.spinner.IsOpen && current.state != BaseScreen.eState.multiplayerAutomatch) {
				return;
			}

			if (overlay.popup.isOpen) {
				overlay.popup.OnClickSkip ();
				return;
			}

			if (overlay.tooltip.isOpen) {
                if (overlay.tooltip.timeOpen > 0.15f) {
                    overlay.tooltip.Close();
                }
				return;
			}

			if (current.currentTray == BaseTray.eTray.gameAnnouncement && game.announcement.currentCall != null && game.announcement.currentCall.type == GameAnnouncement.eType.getReady) {//this is auto triggered call. can't back during this
				Debug.Log ("Ignore Get Ready call on ExitPopup");
				return;
			}

			// Trays listed here are not closed by the back key; the screen's own handler decides
			// instead.
			if (current.currentTray != BaseTray.eTray.none && current.currentTray != BaseTray.eTray.gameStatus && current.currentTray != BaseTray.eTray.gameAnnouncement && current.currentTray != BaseTray.eTray.gameAttackTray
				&& current.currentTray != BaseTray.eTray.gamePause && current.currentTray != BaseTray.eTray.endFriends) {
				current.CloseTray (current.currentTray);
			} else {
				current.AndroidBackButton ();
			}

		}
	}

	public static BackgroundScreen background 		{ get { return Get<BackgroundScreen> (BaseScreen.eState.background); } }
	public static HomeScreen home 					{ get { return Get<HomeScreen> (BaseScreen.eState.home); } }
    public static HelpCenterScreen helpCenter { get { return Get<HelpCenterScreen> (BaseScreen.eState.helpCenter); } }
	public static GameScreen game 					{ get { return Get<GameScreen> (BaseScreen.eState.game); } }
	public static NewsScreen news 					{ get { return Get<NewsScreen> (BaseScreen.eState.news); } }
	public static GameEndScreen gameEnd 				{ get { return Get<GameEndScreen> (BaseScreen.eState.gameEnd); } }
	public static PlayerSelectScreen settingsPlayers 	{ get { return Get<PlayerSelectScreen> (BaseScreen.eState.settingsPlayers); } }
	public static MapSelectScreen settingsMap 		{ get { return Get<MapSelectScreen> (BaseScreen.eState.settingsMap); } }
	public static SettingsScreen settings 			{ get { return Get<SettingsScreen> (BaseScreen.eState.settings); } }
	public static DebugScreen debug 				{ get { return Get<DebugScreen> (BaseScreen.eState.debug); } }
	public static OverlayScreen overlay 				{ get { return Get<OverlayScreen> (BaseScreen.eState.overlay); } }
	public static MultiplayerGamesScreen multiplayerGames { get { return Get<MultiplayerGamesScreen> (BaseScreen.eState.multiplayerGames); } }
	public static MultiplayerAutomatchScreen multiplayerAutomatch { get { return Get<MultiplayerAutomatchScreen> (BaseScreen.eState.multiplayerAutomatch); } }
	public static StoreScreen store 					{ get { return Get<StoreScreen> (BaseScreen.eState.store); } }

	/// <summary>
	/// Returns null for an unregistered state; a screen of a different type registered under that
	/// state makes the cast throw.
	/// </summary>
	private static T Get<T> (BaseScreen.eState state) where T : BaseScreen {
		if (states.ContainsKey (state)) {
			return (T)states [state];
		} else {
			return null;
		}
	}

    /// <summary>
    /// Reports whether a screen position lands on interactive UI, checking the current screen and
    /// then the overlay. It tests active buttons and their direct children, any slider, then active
    /// raycast-blocking canvas groups other than the screen root whose Image, if present, is
    /// enabled.
    /// </summary>
    public static bool GetHit (Vector3 pos) {

		BaseScreen[] screens = new BaseScreen[]{current, UIManager.overlay};

		for (int i = 0; i < screens.Length; i++) {
			BaseScreen screen = screens [i];
			Button[] buttons = screen.gameObject.GetComponentsInChildren<Button> ();
			foreach (Button b in buttons) {
				if (b.gameObject.activeSelf) {
					if (GetRectangleHit (b.transform, pos)) {
						return true;
					} else {
						foreach (Transform tr in b.transform) {
							if (GetRectangleHit (tr, pos)) {
								return true;
							}
						}
					}
				}
			}

			//not really the best way. we could put it on an invisible button
			Slider[] sliders = screen.gameObject.GetComponentsInChildren<Slider> ();
			foreach (Slider s in sliders) {
				if (GetRectangleHit (s.transform, pos)) {
					return true;
				}
			}

			//is a simple way to use blocks raycast for fullscreen panels
			CanvasGroup[] groups = screen.gameObject.GetComponentsInChildren<CanvasGroup> ();
			foreach (CanvasGroup g in groups) {
				//only deactivated if ui is deactivated
				bool imgEnabled = g.GetComponent<Image> () != null ? g.GetComponent<Image> ().enabled : true;
				
				if (g.gameObject.activeSelf && imgEnabled && g.gameObject != screen.gameObject) {
					if (g.blocksRaycasts) {
						if (GetRectangleHit (g.transform, pos)) {
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// tr must be a RectTransform; the point is mapped into its local space through Camera.main and
	/// tested against its rect.
	/// </summary>
	static private bool GetRectangleHit (Transform tr, Vector3 posScreen) {
		RectTransform rt = (RectTransform)tr;
		Vector2 posLocal;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, new Vector2(posScreen.x, posScreen.y), Camera.main, out posLocal);
        return rt.rect.Contains(posLocal);
	}

    /// <summary>
    /// One matrix per GameObject, created on first use and kept, so its placeholder is reused for
    /// later toggles.
    /// </summary>
    private static Dictionary<GameObject, UiElementMatrix> uiGameObject_matrix = new Dictionary<GameObject, UiElementMatrix>();

    public static void SetUiGameObjectActive (GameObject go, bool isActive) {
        if (uiGameObject_matrix.ContainsKey(go) == false) {
            uiGameObject_matrix.Add(go, new UiElementMatrix(go));
        }
        uiGameObject_matrix[go].isVisible = isActive;
    }

    public static void SetScreenInset(float inset) {

    }
}

/// <summary>
/// Hides a UI object by detaching it and putting an empty RectTransform placeholder in its slot,
/// and shows it by reversing the swap. Visibility is read as having a parent, so an object at the
/// scene root counts as hidden.
/// </summary>
public class UiElementMatrix {

    GameObject go, goSwap;

    public UiElementMatrix (GameObject go) {
        this.go = go;
        goSwap = new GameObject("[" + go.name + "]");
        goSwap.AddComponent<RectTransform>();
    }

    public bool isVisible {
        get { return go.transform.parent != null; }
        set {
            if (value == isVisible) {
                return;
            }
            if (value == true) {
                Swap(goSwap, go);
            } else {
                Swap(go, goSwap);
            }
        }
    }

    /// <summary>
    /// goB takes goA's parent, local transform and offsets, and goA is detached and deactivated.
    /// The sibling index is read first and applied last, so goB ends up in goA's old slot.
    /// </summary>
    void Swap(GameObject goA, GameObject goB) {
        int index = goA.transform.GetSiblingIndex();
        RectTransform rectA = goA.GetComponent<RectTransform>();
        RectTransform rectB = goB.GetComponent<RectTransform>();

        goB.SetActive(true);
        goB.transform.SetParent(goA.transform.parent);
        goB.transform.localPosition = goA.transform.localPosition;
        goB.transform.localEulerAngles = goA.transform.localEulerAngles;
        goB.transform.localScale = goA.transform.localScale;
        rectB.offsetMin = rectA.offsetMin;
        rectB.offsetMax = rectA.offsetMax;
        

        goA.transform.SetParent(null);
        goA.SetActive(false);

        goB.transform.SetSiblingIndex(index);
    }
}
