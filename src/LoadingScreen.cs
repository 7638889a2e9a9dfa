/*
 * Runs the startup sequence. Enter resets the avatars and the panel, then the IEnter coroutine
 * plays the intro movie, starts the user and server init and runs a panel-and-avatar intro
 * animation. On Android the server callbacks fetch a device exclusion list before reaching
 * OnExclusionListLoaded. Whichever of the animation end and that callback chain finishes second
 * calls GotoFirstScreen, which picks the notifications, home or age screen. Any login error code
 * is kept and handled when the screen exits.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

//============================================================//
//============================================================//

public class LoadingScreen : BaseScreen
{
    //  PUBLIC
    public LoadingScreen () : base (eState.loading, false, false) {}

    //  PRIVATE
    private bool _hasSeenAnim;
    /// <summary>
    /// Set when the server chain completes before the animation, so the animation's end navigates;
    /// _hasSeenAnim is the mirror flag for the opposite order.
    /// </summary>
    private bool _initializedPlugins;
    private CharacterAnimation[] _avatars;
    private UnityEngine.UI.Image _backColor;
    private RectTransform _panel;
    private Vector3 _panelRestPos;
    /// <summary>
    /// Server error code from init, -1 for none; Exit passes any other value to HandleError.
    /// </summary>
    private int _loginError = -1;

    //============================================================//
    //  INIT
    public override void Init ()
    {
        base.Init();
        _loginError = -1;

        _backColor = Get<UnityEngine.UI.Image>("under");
        _panel = Get<RectTransform>("imgTV");
        _panelRestPos = _panel.anchoredPosition;

        _avatars = new CharacterAnimation[3];
        _avatars[0] = Get<CharacterAnimation>("avatar1");
        _avatars[0].canPlayRandomIdle = false;
        _avatars[1] = Get<CharacterAnimation>("avatar2");
        _avatars[1].canPlayRandomIdle = false;
        _avatars[2] = Get<CharacterAnimation>("avatar3");
        _avatars[2].canPlayRandomIdle = false;
    }

    public override void Enter()
    {
        base.Enter();
        _backColor.enabled = true;
        UIManager.overlay.cast.SetVisible(false);
        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);
        UIManager.background.SetBgColor(Data.packs.classic.bgColor, 0f);

        _avatars[0].SetAvatar(Data.avatars.AVATAR1MFR, Config.AvatarColor.Red, 1);
        _avatars[1].SetAvatar(Data.avatars.AVATAR3MGB, Config.AvatarColor.Red, 1);
        _avatars[2].SetAvatar(Data.avatars.AVATAR7FRU, Config.AvatarColor.Red, 1);
        for (int i=0; i < _avatars.Length; i++)
        {
            _avatars[i].gameObject.SetActive(false);
        }

        // The panel starts at zero scale, 100 units below its rest position, ready to pop in.
        _panel.localScale = new Vector3(0, 0, 1);
        _panel.anchoredPosition = _panelRestPos - new Vector3(0f, 100f, 0f);
        _panel.GetComponent<CanvasGroup>().alpha = 1f;

        StartCoroutine(IEnter());
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);
        for (int i=0; i < _avatars.Length; i++)
        {
            _avatars[i].ClearAvatarAndTexture();
        }

        if (_loginError != -1)
        {
            HandleError(_loginError);
        }
        UIManager.overlay.spinner.Close();
    }

    private IEnumerator IEnter ()
    {
        _hasSeenAnim = false;
        _initializedPlugins = false;

        for (int i=0; i < Data.avatars.Length; i++)
        {
            Data.avatars[i].InitAnimationClips();
        }
        
        yield return 0;
        Data.tracking.t_Intro_Video.LogScreen(new Dimension[] {
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        }, null);
        //play intro
        FullScreenMovieControlMode fullscreenMode = Platform.isDevelopment || Settings.hasSeenIntro?
            FullScreenMovieControlMode.CancelOnInput:
            FullScreenMovieControlMode.Hidden;
        // Input can cancel the movie only in development builds or once the intro has been seen;
        // otherwise controls are hidden. The silent file is picked when music volume is 0.25 or
        // less.
        string videoPath = Sfx.volumeMusic > 0.25f ? "introVideo.m4v" : "introVideo_silent.m4v";
        Handheld.PlayFullScreenMovie( videoPath, Color.black, fullscreenMode,  FullScreenMovieScalingMode.AspectFill);

        //when video finishes:
        yield return 0;
        yield return 0;
        Settings.hasSeenIntro = true;

        _backColor.enabled = false;
        UIManager.background.Enter();
        UIManager.background.ToggleGlow(false);
        Server.AbortLastCall();
        RiskUser.InitUserAndServer(OnServerManualInit);
        
		
        // Timeline: the panel pops in after 0.15 s, avatars appear at their configured delays, the
        // panel slides down and fades starting 1.2 s after the pop-in, and 0.15 s after the fade
        // ends the screen either navigates or waits for the server.
        DOVirtual.DelayedCall(0.15f, delegate()
        {
            Data.audio.sfx_BigScreenEditionFanfare.Play();
            UIManager.background.AnimatePopin();
            _panel.localScale = new Vector3(0, 0, 1);
            _panel.anchoredPosition = _panelRestPos - new Vector3(0f, 100f, 0f);
            _panel.DOAnchorPos(_panelRestPos, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "y");
            _panel.DOScaleX(1f, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "scaleX");
            _panel.DOScaleY(1f, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "scaleY");
            DOVirtual.DelayedCall(Data.ani.BigScreen_MiddleAvatar_In.delay, delegate()
            {
                _avatars[0].gameObject.SetActive(true);
                _avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, Data.ani.BigScreen_MiddleAvatar_In.duration, false);
                // Popup, victory and popdown animations are requested with the middle-avatar
                // timing values.
                _avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, Data.ani.BigScreen_MiddleAvatar_Anim.delay, false);
                _avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, Data.ani.BigScreen_MiddleAvatar_Out.delay, false);
            });
            DOVirtual.DelayedCall(Data.ani.BigScreen_SideAvatars_In.delay, delegate()
            {
                for (int i=1; i < 3; i++)
                {
                    _avatars[i].gameObject.SetActive(true);
                    _avatars[i].PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, Data.ani.BigScreen_SideAvatars_In.duration, false);
                    _avatars[i].PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, Data.ani.BigScreen_SideAvatars_Out.delay, false);
                }
            });
            DOVirtual.DelayedCall(1.2f, delegate()
            {
                _panel.DOAnchorPos(_panelRestPos - new Vector3(0f, 100f, 0f), Data.ani.BigScreen_Panel_out.duration).SetCurve(Data.ani.BigScreen_Panel_out, "y");
                _panel.GetComponent<CanvasGroup>().DOFade(0f, Data.ani.BigScreen_Panel_out.duration).SetCurve(Data.ani.BigScreen_Panel_out, "alpha").OnComplete(delegate()
                {
                    DOVirtual.DelayedCall(0.15f, delegate()
                    {
                        // Navigation only happens if no other screen has taken over during the
                        // animation.
                        if (UIManager.current.state == BaseScreen.eState.loading)
                        {
                            if (_initializedPlugins)
                            {
                                GotoFirstScreen();
                            }
                            else
                            {
                                // Server not done yet: show a login spinner and set _hasSeenAnim
                                // so OnExclusionListLoaded navigates when it arrives.
                                UIManager.overlay.spinner.Open(false, true, Data.copy.ui_createProfile_spinner_logIn);
                                _hasSeenAnim = true;
                            }
                        }
                    });
                });
            });
        });
    }

    private void GotoFirstScreen ()
    {
        Data.music.music_menu.PlayMusic();
        UIManager.overlay.spinner.Close();
        // Logged-in adults not yet asked about notifications, off tvOS, see the notifications
        // screen; other logged-in users go home, and anyone not logged in starts at age entry.
        if (RiskUser.isLoggedIn)
        {
			// Ask for push permissions immediately after creating new profile
			// Display at most once (thus also affects returning login users who have not yet seen this screen)
			// Doesn't work on Apple TV
            if(!Platform.isTvOS && !RiskUser.hasRequestedNotifications && RiskUser.IsAdult)
            {
				UIManager.Goto(eState.welcomeNotifications, true, true);
            }
			else 
			{
				UIManager.Goto(eState.home, true, true);
            }
        }
        else
        {
            UIManager.Goto(eState.age, true, true);
        }
    }

    private void OnServerManualInit (DServerApi item, int error)
    {
        if (Platform.isDevelopment && error != -1)
        {
            Debug.Log("Server initial init. Error: "+error);
		}

		// Only stored here; the error is reported in Exit, after navigation, and the flow
		// continues either way.
		_loginError = error;

        // The exclusion list is fetched only on Android; the editor and other platforms go
        // straight on with a success code.
        if (Platform.isEditor)
        {
            OnExclusionListLoaded(null, -1);
        }
        else if (Platform.isAndroid)
        {
            // When a cast connection attempt is pending, device info is reported first and the
            // list is fetched afterwards in OnDataSentToExclusionList.
            if (Settings.attemptingToConnectToCC)
            {
                Data.serverApi.chromecastReport.Call (OnDataSentToExclusionList, Settings.deviceExclusionInfo);
            }
            else
            {
                Data.serverApi.chromecastExclusions.Call (OnExclusionListLoaded);
            }
        }
        else
        {
            OnExclusionListLoaded(null, -1);
        }
    }

    private void OnDataSentToExclusionList (DServerApi item, int error)
    {
        // The flag is cleared whatever the report's error, so a later start does not report again;
        // the list is then fetched.
        Settings.attemptingToConnectToCC = false;
        Data.serverApi.chromecastExclusions.Call (OnExclusionListLoaded);
    }

    private void OnExclusionListLoaded (DServerApi item, int error)
    {
        if (!Platform.isEditor && Platform.isAndroid)
        {
            // The list is processed only on a successful reply; on failure it is skipped and
            // startup continues.
            if (error == -1)
            {
                Settings.loadedDeviceExclusionList = true;
                Settings.ProcessExclusionList(item.GetList("exclusions"));
            }
        }

        // The editor navigates at once without waiting for the animation.
        if (Platform.isEditor)
        {
            GotoFirstScreen ();
        }
        else if (_hasSeenAnim)
        {
            GotoFirstScreen ();
        }
        else
        {
            // Animation still running: its end checks this flag and navigates.
            _initializedPlugins = true;
        }
    }
}
