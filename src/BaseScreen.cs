/*
 * Base class for UI screens: it builds a shared fade background, switches a screen on and off
 * through Enter and Exit, and passes Enter, Exit and Update on to the BaseModule objects created
 * with CreateModule. The screen that is entering or leaving sets which overlay controls show:
 * tokens, cast button, help button, and next and back buttons. The multiplayer region runs a
 * single polling coroutine on UIManager.instance. Every 0.25 seconds it moves the network
 * connection on one step (online, connected, lobby, room) until it joins the target room, times
 * out or gives up. The store and token helpers decide whether a purchase or a token spend can go
 * ahead, and show the matching popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Diagnostics;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(CanvasGroup))]
public class BaseScreen : BaseTray {

	/// <summary>
	/// Each member has an explicit number, so the order they are declared in is not their numeric
	/// order. Changing a number changes the value of any cast to int.
	/// </summary>
	public enum eState {unkown = -1, background = 22, debug = 0, overlay = 20, loading = 25, language = 6, age = 23, createProfile = 7, createProfileName = 9, createProfileAvatar = 10, welcomeTokens = 12, welcomeNotifications = 13, updateRequired = 26,
		tokensRestored = 16,
		home = 1, store = 15, leaderboard = 17, profile = 18, statistics = 19, helpCenter = 8, multiplayerGames = 3, multiplayerAutomatch = 24, settings = 14, settingsMap = 21, settingsAdvanced = 4, settingsPlayers = 5,
		game = 2, gameEnd = 11, endFriends = 28, news = 29, credits = 30};
    
    #region vars

    [HideInInspector]
	protected eState _state;
	[HideInInspector]
	public Canvas canvas;
	public bool showTokens;
	private bool showCastButton = true;

	[HideInInspector]
	public bool isActive;

    private bool showHelpButton;

    protected List<BaseModule> listModules = new List<BaseModule>();

    // Auto rejoin
	private static IEnumerator lastIAutoJoin_Update;
	private string autoJoinGameId = string.Empty;
	private float autoJoinGameTimeStart;
	private bool autoJoinGameIsFriendInvite;
	/// <summary>
	/// Unscaled time of the first AutoConnect_Check. Restarts do not reset it, so the spinner count
	/// in AutoConnect_ShowSpinner measures time since the whole attempt began.
	/// </summary>
	private float autoJoinTimeStartCheck;

    private AndroidMessage storeMessage;
    #endregion
    #region get+set

    public BaseScreen(eState state, bool showCastButton, bool showHelpButton) {
		_state = state;
		hoverManager = new HoverManager(this);
		this.showCastButton = showCastButton;
        this.showHelpButton = showHelpButton;
    }

	public eState state { get { return _state; } }

	#endregion

	public virtual void Init() {

		// Common init code for all screens	
		canvas = transform.parent.gameObject.GetComponent<Canvas>();
		(gameObject.transform as RectTransform).anchoredPosition = Vector2.zero;

        // The fade child is moved to first sibling so it is drawn behind the screen's other
        // content. Its CanvasGroup blocks raycasts, so it can catch clicks meant for what lies
        // beneath.
        GameObject fade = new GameObject("fade");
        fade.transform.SetParent(gameObject.transform);
        fade.transform.localScale = Vector3.one;
        fade.transform.SetAsFirstSibling();
        CanvasGroup cg = fade.AddComponent<CanvasGroup>();
        cg.blocksRaycasts = true;
        cg.interactable = true;
        trayBkg = fade.gameObject.AddComponent<Image>();
        trayBkg.sprite = Assets.Get<Sprite>("white");
        // Starts as transparent black and disabled; it stays invisible until something else
        // changes it.
        trayBkg.color = new Color(0, 0, 0, 0);
        trayBkg.enabled = false;

        // Pos
        RectTransform rt = (RectTransform)fade.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // The negative min and positive max offsets stretch the fade 5 units past every edge of
        // the parent, so no seam shows at the borders.
        rt.offsetMin = Vector2.one * -5;
        rt.offsetMax = Vector2.one * 5;
    }

    /// <summary>
    /// The order is: activate, retranslate, enter modules, set overlay controls, set hover focus,
    /// play the enter animation, then set up focus groups. Subclasses that override this should
    /// call the base method to keep that order.
    /// </summary>
    public virtual void Enter() {

		UIManager.SetUiGameObjectActive(gameObject, true);
		isActive = true;

		// Retranslate any translation components as the language might have changed since last time
		TranslationComponent[] temp = this.gameObject.GetComponentsInChildren<TranslationComponent> (true);
		for(int i = 0; i < temp.Length; i++)
        { 
			temp[i].Check ();
		}

		// Enter modules
		foreach (BaseModule module in listModules) {
			module.Enter ();
		}

		UIManager.overlay.tokens.SetVisible (showTokens);
		UIManager.overlay.cast.SetVisible (showCastButton);
		UIManager.overlay.SetHelpVisible (showHelpButton);

		// Overlay and background screens sit beside other screens, so they never take hover focus.
		if (state != eState.overlay && state != eState.background) {
			hoverManager.Enter ();
			hoverManager.SetFocus();
		}

		// Anims
		EnterAnim ();

		SetupFocusGroup();

		HoverManager.autoScrollPaused = false;
	}

	public virtual void SetupFocusGroup() {
		
	}

    public virtual void EnterAnim() {

    }

    /// <summary>
    /// isCloseTray selects whether the tray is closed here as well.
    /// </summary>
    public virtual void Exit(eState stateNext, bool isCloseTray) {

        // Exit any modules.
        foreach (BaseModule module in listModules) {
			module.Exit ();
		}

        UIManager.overlay.title.Close();

        // Close tray?
        if (isCloseTray) {
            CloseTray();
        }

        UIManager.SetUiGameObjectActive(gameObject, false);

		isActive = false;

		UIManager.overlay.title.Close ();

		if (state != eState.overlay && state != eState.background) {
			hoverManager.Exit ();
		}

		UIManager.overlay.FadeScreen (false, 0.5F, 0);

		// This also stops an auto-connect loop started from another screen, because the coroutine
		// handle is static.
		AutoConnect_Clear ();
    }

	public virtual void ChromecastConnected() {

	}

    public virtual void AndroidBackButton() {
        UIManager.Back();
    }

    protected virtual void Update() {

		// Update other modules, for example the input modules etc.
        foreach (BaseModule module in listModules) {
			// A module with no GameObject is always updated. One with a GameObject is updated only
			// while that object is active itself. Tray items also need their tray open, unless
			// updateWhenClosed is set.
			if (module.go == null || (module.go != null && module.go.activeSelf)) {
				if(!module.isTrayItem || (module.isTrayItem && module.isTrayOpen) || module.updateWhenClosed) {
					module.Update();
				}
			}
		}
	}

    public virtual void OnControllerShake()
    {
    }

    public virtual void OnNextButtonPressed()
    {

    }

	public virtual void OnBackButtonPressed() {
		UIManager.Back();
	}


    public void SetNextButtonVisibility(bool visible)
    {
        // Has no effect unless this screen is the current one, so a screen in the background
        // cannot change the overlay buttons.
        if (UIManager.current.state != state)
            return;
        UIManager.overlay.SetButtonVisibility(true, visible);
    }

    public void SetBackButtonVisibility(bool visible)
    {
        if (UIManager.current.state != state)
            return;
        UIManager.overlay.SetButtonVisibility(false, visible);
    }

    public bool IsCurrentState() {
        bool result = false;
        if (UIManager.current != null && UIManager.current.state == _state)
            result = true;
        return result;
    }

	#region Multiplayer

	public void AutoConnect_Clear()
	{
		autoJoinGameId = string.Empty;
		autoJoinGameIsFriendInvite = false;
		autoJoinGameTimeStart = 0;

		// Stopping and nulling the handle lets the next AutoConnect_Check start a fresh loop.
		if (lastIAutoJoin_Update != null) { 
			UIManager.instance.StopCoroutine(lastIAutoJoin_Update);
			lastIAutoJoin_Update = null;
		}

		UIManager.overlay.spinner.Close ();
	}

	/// <summary>
	/// An empty game id means "just get into the lobby". A non-empty id is the room to rejoin or
	/// the invitation to join.
	/// </summary>
	public void AutoConnect_Setup(string autoJoinGameId, bool autoJoinGameIsFriendInvite)
	{
		this.autoJoinGameId = autoJoinGameId;
		this.autoJoinGameIsFriendInvite = autoJoinGameIsFriendInvite;
		autoJoinGameTimeStart = Time.time;

		UnityEngine.Debug.Log ("[AutoConnect_Setup] Game ID: " + autoJoinGameId);

		AutoConnect_Check();
	}

	public void AutoConnect_Check() {
		
		if (lastIAutoJoin_Update != null)
			return;

		autoJoinTimeStartCheck = Time.unscaledTime;
		// The coroutine runs on UIManager.instance, not on this screen, so its lifetime does not
		// depend on this screen's GameObject.
		lastIAutoJoin_Update = IAutoConnect_Update (0);
		UIManager.instance.StartCoroutine (lastIAutoJoin_Update);
	}

	/// <summary>
	/// Each pass moves the connection on by one stage. A stage that is not ready yet calls
	/// AutoConnect_UpdateRestart, which schedules another pass after 0.25 real seconds. A pass that
	/// succeeds or gives up calls AutoConnect_UpdateExit. Whenever AutoConnect_ShowSpinner returns
	/// true, the attempt has timed out and already ended, so the pass stops at once.
	/// </summary>
	public IEnumerator IAutoConnect_Update(float timeWait) {

		yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeWait));

		eState currentState = UIManager.current.state;

		// Auto-connect only carries on while one of these five screens is current; on any other
		// screen it cancels and closes the spinner.
		if (currentState != eState.multiplayerGames && currentState != eState.multiplayerAutomatch && currentState != eState.game && currentState != eState.settingsMap && currentState != eState.settingsPlayers) {
			AutoConnect_UpdateExit(false, "AutoJoinUpdate: Cancel, wrong UI state: " + currentState);
			yield break;
		}

		if (!NetworkManager.isOnline) {
			if (AutoConnect_ShowSpinner())
				yield break;
			AutoConnect_UpdateRestart();
			yield break;
		}
		
		if (!NetworkManager.isConnected) {
			if (AutoConnect_ShowSpinner())
				yield break;
			// If disconnected, connect
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				NetworkManager.Connect();
			}
			AutoConnect_UpdateRestart();
			yield break;
		}

		if (!NetworkManager.isLobby) {

			// When the player is outside the lobby but still in a room, it leaves first. The next
			// pass then waits for the lobby.
			if (NetworkManager.isJoined) {
				if (AutoConnect_ShowSpinner())
					yield break;

				NetworkManager.Leave();
			}

			AutoConnect_UpdateRestart();
			yield break;
		}

		if (autoJoinGameId != string.Empty) {

			RoomInfo[] rooms = NetworkManager.GetRooms(autoJoinGameIsFriendInvite ? NetworkManager.eHostType.friends : NetworkManager.eHostType.others);

			for (int i = 0; i < rooms.Length; i++) {
				// A matching room that is visible is joined directly and the spinner is kept open.
				// One that is hidden and closed ends the attempt. One that is hidden but still
				// open falls through to the search-and-join below.
				if (rooms[i].name == autoJoinGameId) {

					if (rooms[i].visible) {
						if (AutoConnect_ShowSpinner())
							yield break;

						UIManager.multiplayerGames.JoinGame (autoJoinGameIsFriendInvite, autoJoinGameId);
						AutoConnect_UpdateExit(true, "AutoJoinUpdate: Cancel, wrong UI state: " + currentState);
						yield break;
					} else if (!rooms[i].open) {
						UnityEngine.Debug.LogError("Room already closed, should abort auto connect");
						AutoConnect_UpdateExit(false, "Room already closed");
						yield break;
					}
				}
			}

			// Couldn't find the room - search for it
			if (AutoConnect_ShowSpinner())
				yield break;

			// The host type for this search comes from Config.SetupIsFriends, not from
			// autoJoinGameIsFriendInvite.
			NetworkManager.Join(true, Config.SetupIsFriends ? NetworkManager.eHostType.friends : NetworkManager.eHostType.others, autoJoinGameId);
			AutoConnect_UpdateExit(true, string.Empty);
			yield break;
		}

		if (autoJoinGameId != string.Empty) {
			if (autoJoinGameIsFriendInvite)
				UIManager.overlay.spinner.Open(false, false, Data.copy.ui_spinner_multiplayer_joiningInvitation, false);
			else
				UIManager.overlay.spinner.Open(false, false, Data.copy.ui_spinner_multiplayer_reconnecting, false);
		}

		AutoConnect_UpdateExit(false, "Completed");
	}

	private void AutoConnect_UpdateRestart() {
		if (lastIAutoJoin_Update != null) {
			UIManager.instance.StopCoroutine(lastIAutoJoin_Update);
			lastIAutoJoin_Update = null;
		}

		lastIAutoJoin_Update = IAutoConnect_Update (0.25F);
		UIManager.instance.StartCoroutine(lastIAutoJoin_Update);
	}

	private void AutoConnect_UpdateExit(bool keepSpinnerAlive, string reason) {
		if (lastIAutoJoin_Update != null) {
			UIManager.instance.StopCoroutine(lastIAutoJoin_Update);
			lastIAutoJoin_Update = null;
		}

		if (!keepSpinnerAlive && UIManager.overlay.spinner.IsOpen) {
			UIManager.overlay.spinner.Close();
		}

		if (reason != string.Empty) {
		}
	}

	private bool AutoConnect_ShowSpinner() {
		if (UIManager.current.state == eState.game) {
			// On the game screen the spinner shows a count: floor(delta/2)+1, held between 1 and
			// 16. For example, 10.5 s after the first check, delta is 10 and repeat is 6. Before
			// 0.5 s, delta is negative and the count clamps to 1. Once 30.5 s have passed, delta
			// reaches 30 and repeat reaches 16, which triggers the reconnection timeout.
			float delta = Time.unscaledTime - (autoJoinTimeStartCheck + 0.5f);
			int repeat = Mathf.FloorToInt(delta/2) + 1;
			repeat = Mathf.Clamp(repeat, 1, 16);
			UIManager.overlay.spinner.Open (false, false, Data.copy.popup_gameDroppedOutReconnectingSpinner, repeat, 16);

			if (repeat >= 16) {
				UIManager.game.reconnection.TimeOut();
				AutoConnect_UpdateExit(false, string.Empty);
				return true;
			}
		} else if (autoJoinGameId == string.Empty) {
			UIManager.overlay.spinner.Open (false, false, Data.copy.ui_spinner_multiplayer_connecting);
		} else if (autoJoinGameIsFriendInvite) {
			UIManager.overlay.spinner.Open (false, false, Data.copy.ui_spinner_multiplayer_joiningInvitation);
		} else {
			UIManager.overlay.spinner.Open (false, false, Data.copy.ui_spinner_multiplayer_reconnecting);
		}

		return false;
	}

	public virtual void Reconnect_Succeeded() {

		UnityEngine.Debug.Log ("[BaseScreen.Reconnect_Succeeded] Game Mode: " + GameManager.gameMode + " | Mode: " + GameManager.mode);

		Settings.gameInProgress = true;
		GameManager.isPaused = false;

		UIManager.overlay.spinner.Close();
		// The client is paused behind a spinner that opens on top of popups, and it waits for the
		// host to tell it to continue. Settings.gameInProgress is set first so the game counts as
		// running while paused.
		UIManager.overlay.popup.Close (); // Spinner gets closed on the client that gets marked as Missing.
		UIManager.overlay.spinner.Open(true, true, Data.copy.spinner_awaitingHostInstructions); // true true, will open on top of popup etc. this screen awaits a packet from the host instructing the client to continue, at the moment we only need to instruct the client to continue from paused state
		GameManager.isPaused = true;

		NetworkRisk.ReConnect (NetworkManager.player);
	}


	#endregion
	#region module

	/// <summary>
	/// With an empty name the module's go stays null, which Update treats as always active. A
	/// non-empty name must match a child path of this transform. Modules are updated in the order
	/// they were created.
	/// </summary>
	public T CreateModule<T>(string transformName = "") where T : BaseModule, new() {
		T result = new T();

        if (transformName != string.Empty)
            result.go = transform.Find(transformName).gameObject;
        result.Init();
		listModules.Add (result);
		return result;
	}

	#endregion

	public void AttemptToGoToStore(DIap iapToOpenAt = null) {
		// Cleared first, so any early return leaves no stale store target behind.
		UIManager.store.openStoreToThis = null;
        if (!RiskUser.IsAdult) { 
            // stores can't be accessed
            return;
        }
        if (UIManager.current.state == eState.settingsPlayers || UIManager.current.state == eState.game || UIManager.current.state == eState.gameEnd) { 
            // stores can't be accessed
            return;
        }

        // If we're already initialised and we have prices stored in cache, go to the store without restoring
        if (DIap.isInited && DIap.IsStoreCached) { 
            GotToStore(iapToOpenAt);
            return;
        }

        // Init store plugins
        DIap.InitPlugins((success) => {
            if (success || DIap.IsStoreCached) {
                GotToStore(iapToOpenAt);
            }
            else {
                // if store isnt available and theres no cache, show why
                CreateStoreUnavailablePopup();
            }
        });
    }

    public void CreateStoreUnavailablePopup() {

		UnityEngine.Debug.Log("Could not init plugins and no store cached");
        if (storeMessage == null || !storeMessage.isActiveAndEnabled) { // prevent multiple messages from opening
            // The popup copy is split at its first newline: the text before it becomes the title
            // and the rest becomes the body. For example, "Title\nBody text" gives "Title" and
            // "Body text".
            storeMessage = AndroidMessage.Create(Data.copy.popup_storeUnavailable.copy.Substring(0, Data.copy.popup_storeUnavailable.copy.IndexOf('\n')),
                                                     Data.copy.popup_storeUnavailable.copy.Substring(Data.copy.popup_storeUnavailable.copy.IndexOf('\n') + 1));
        }
    }

    void GotToStore(DIap iapToOpenAt) {
        UIManager.store.openStoreToThis = iapToOpenAt;
        UIManager.Goto(eState.store);
    }

    /// <summary>
    /// OnResponse(true) is called right away when tokens are not limited, the user is premium, or
    /// tokensRequired is 0. With enough tokens, the answer comes from the confirm popup. Short on
    /// tokens, adults are offered the store and under-age users only see an info popup; in both
    /// cases OnResponse is not called.
    /// </summary>
    public void ContinueWithTokens(System.Action<bool> OnResponse, DTranslation copyAsk, int tokensRequired) {

		if (Settings.tokensState != TokensState.Limited) {
			if (OnResponse != null)
				OnResponse (true);
			return;
		}

		if (Settings.isPremium || tokensRequired == 0) {
			OnResponse (true);
            return;
		} else {
			if (UIManager.overlay.tokens.GetTokens () >= tokensRequired) {
				UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, true, (response) => {
					if (response == OverlayPopup.eResponse.confirm) {
						OnResponse (true);
					} else {
						OnResponse (false);
					}
				}, 
                copyAsk, tokensRequired, (tokensRequired > 1 ? "s" : string.Empty));
			} else {
                Coroutine countdownCoroutine = null;
                if (RiskUser.IsAdult) {
					UIManager.overlay.popup.Open (OverlayPopup.eType.attention, true, true, (response) => {
						if (response == OverlayPopup.eResponse.confirm) {
							UIManager.Goto(eState.store);
                            // The lambda captures the countdownCoroutine variable itself. It is
                            // assigned after the popup opens, so by the time the user confirms it
                            // holds the coroutine started below.
                            if (countdownCoroutine != null)
                                StopCoroutine(countdownCoroutine);
                        }
					}, UIManager.overlay.tokens.GetTokens() > 0 ? Data.copy.popup_tokensNotEnoughTokens : Data.copy.popup_tokensOutOfTokens, UIManager.overlay.tokens.FormattedTimeTillRecharge(), tokensRequired, (tokensRequired > 1 ? "s" : string.Empty));
            }
                else {
                    UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, Data.copy.popup_tokensOutOfTokensUnder13, UIManager.overlay.tokens.FormattedTimeTillRecharge(), tokensRequired > 1 ? "s" : string.Empty);
                }
                countdownCoroutine = StartCoroutine(TokensCountdown(tokensRequired));
            }
		}
	}

    /// <summary>
    /// Refreshes the recharge countdown in the open popup every half second, and closes the popup
    /// once enough tokens have recharged. It ends as soon as the popup is no longer open, whether
    /// the user closed it or this loop did.
    /// </summary>
    IEnumerator TokensCountdown(int tokensRequired) {
        while (true) {
            yield return new WaitForSeconds(0.5f); // Update the popup copy every half second
			if (UIManager.overlay.popup.isOpen) {
                if (RiskUser.IsAdult) {
                    if (UIManager.overlay.tokens.GetTokens() > 0) {
                        UIManager.overlay.popup.UpdateCopy(Data.copy.popup_tokensNotEnoughTokens, UIManager.overlay.tokens.FormattedTimeTillRecharge(), tokensRequired, tokensRequired > 1 ? "s" : string.Empty);
                    }
                    else {
                        UIManager.overlay.popup.UpdateCopy(Data.copy.popup_tokensOutOfTokens, UIManager.overlay.tokens.FormattedTimeTillRecharge(), tokensRequired, tokensRequired > 1 ? "s" : string.Empty);
                    }
                }
                else {
                    UIManager.overlay.popup.UpdateCopy(Data.copy.popup_tokensOutOfTokensUnder13, UIManager.overlay.tokens.FormattedTimeTillRecharge());
                }
				if (UIManager.overlay.tokens.GetTokens() >= tokensRequired) {
					UIManager.overlay.popup.Close();
				}
			} else {
				yield break;
			}
		}
	}

	protected void QuitApp(){ 
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnConfirmQuitApp, Data.copy.popup_quitApp);
	}

	void OnConfirmQuitApp(OverlayPopup.eResponse response){ 

		if(response == OverlayPopup.eResponse.confirm){
			// Disposes each thread object of the current process, then kills the process, so the
			// app exits without further Unity shutdown steps.
			foreach(ProcessThread thread in Process.GetCurrentProcess().Threads)
				thread.Dispose();
			Process.GetCurrentProcess().Kill();
		}

	}

	public virtual void OnHelpPressed() {
		
	}
}
