/*
 * Loading screen that plays the intro video, starts user and server setup, handles the device
 * exclusion list and runs the panel and avatar intro before moving to the first real screen. The
 * animation and the exclusion-list load finish separately; the seenAnim and initedPlugins flags
 * let whichever finishes second call GotoFirstScreen. A login error is stored and shown only on
 * Exit.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class Ui_loading : Ui
{
	private Image backColor;

	// external panel that's supposed to look like an older TV
	private RectTransform panel;
	/// <summary>
	/// Rest position is captured once at Init, and every panel tween is measured from it.
	/// </summary>
	private Vector3 panelRestPos;

	/// <summary>
	/// Slot 0 plays the middle-avatar timings, and slots 1 and 2 play the side-avatar timings.
	/// </summary>
	CharacterAnimation[] avatars = new CharacterAnimation[3];

    float rotationSpeed = -0.125f;

    public Ui_loading()
        : base(Ui.eState.loading, false, false)
    {
    }

    #region init
    public override void Init()
    {
        base.Init();
        backColor = Get<Image>("under");
        panel = Get<RectTransform>("imgTV");
        panelRestPos = panel.anchoredPosition;

        avatars[0] = Get<CharacterAnimation>("avatar1");
        avatars[0].canPlayRandomIdle = false;
        avatars[1] = Get<CharacterAnimation>("avatar2");
        avatars[1].canPlayRandomIdle = false;
        avatars[2] = Get<CharacterAnimation>("avatar3");
        avatars[2].canPlayRandomIdle = false;
    }
	#endregion

	#region enter/exit
	public override void Exit(Ui.eState stateNext, bool isCloseTray)
	{
		base.Exit(stateNext, isCloseTray);
		// Avatar data and textures are cleared on every exit.
		for (int i = 0; i < avatars.Length; ++i)
		{
			avatars[i].ClearAvatarAndTexture();
		}

		// show error messages only after fully leaving screen
		if (loginError != -1)
		{
			HandleError(loginError);
		}

		UiManager.overlay.spinner.Close();
	}// End of function Exit
	
	private int loginError = -1;

	public float glowSpinInAngle = -90;
	public override void Enter()
    {
        base.Enter();
        backColor.enabled = true;

		UiManager.overlay.cast.SetVisible(false);

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);

		UiManager.background.SetBgColor(Data.packs.classic.bgColor);

		avatars[0].SetAvatar(Data.avatars.AVATAR1MFR, Config.AvatarColor.Red, 1);
		avatars[1].SetAvatar(Data.avatars.AVATAR3MGB, Config.AvatarColor.Red, 1);
		avatars[2].SetAvatar(Data.avatars.AVATAR7FRU, Config.AvatarColor.Red, 1);

		// Avatars stay hidden until their delayed calls show them.
		foreach (CharacterAnimation avatar in avatars)
		{
			avatar.gameObject.SetActive(false);
		}

		// The panel starts at zero scale, 100 units below rest and fully opaque, undoing the fade
		// from the previous exit.
		panel.localScale = new Vector3(0, 0, 1);
		panel.anchoredPosition = panelRestPos - new Vector3(0, 100, 0);
		panel.GetComponent<CanvasGroup>().alpha = 1;

		StartCoroutine(IEnter());
	}// End of function Enter
	
	bool seenAnim = false;
	bool initedPlugins = false;
	IEnumerator IEnter()
	{
		// Both flags are reset on each entry, so a revisit waits for both steps again.
		seenAnim = false;
		initedPlugins = false;

		for (int i = 0; i < Data.avatars.Length; ++i)
		{
			Data.avatars[i].InitAnimationClips();
		}
		// Waits one frame after the animation clips are initialised.
		yield return 0;

		Data.tracking.t_Intro_Video.LogScreen(new Dimension[] {
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()) });
		
		// On first viewing the video controls are hidden; later viewings use CancelOnInput. The
		// sound version plays only when music volume is above 0.25.
		if (!Settings.hasSeenIntro)
		{
			if (Sfx.volumeMusic > 0.25f)
			{
				Handheld.PlayFullScreenMovie("introVideo.m4v", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
			}
			else
			{
				Handheld.PlayFullScreenMovie("introVideo_silent.m4v", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
			}
		}
		else
		{
			if (Sfx.volumeMusic > 0.25f)
			{
				Handheld.PlayFullScreenMovie("introVideo.m4v", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
			}
			else
			{
				Handheld.PlayFullScreenMovie("introVideo_silent.m4v", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
			}
		}

		// Waits two frames after the movie call before continuing.
		yield return 0;
		yield return 0;

		Settings.hasSeenIntro = true;

		backColor.enabled = false;
		UiManager.background.Enter();
		UiManager.background.ToggleGlow(false);

		Server.AbortLastCall();

		// Starts the callback chain that ends in OnExclusionListLoaded.
		RiskUser.InitUserAndServer(OnServerManualInit);

		// Timeline: after 0.25 s the fanfare plays and the panel grows in, avatars appear at their
		// data-driven delays, 2 s later the panel slides down and fades, and 0.25 s after the fade
		// the screen decides where to go.
		DOVirtual.DelayedCall(0.25f,()=>
		{
			Data.audio.sfx_BigScreenEditionFanfare.Play();
			UiManager.background.AnimatePopin();

			panel.localScale = new Vector3(0, 0, 1);
			panel.anchoredPosition = panelRestPos - new Vector3(0, 100, 0);

			panel.DOAnchorPos(panelRestPos, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "y");
			panel.DOScaleX(1, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "scaleX");
			panel.DOScaleY(1, Data.ani.BigScreen_Panel_in.duration).SetCurve(Data.ani.BigScreen_Panel_in, "scaleY");

			DOVirtual.DelayedCall(Data.ani.BigScreen_MiddleAvatar_In.delay, () =>
			{
				avatars[0].gameObject.SetActive(true);
				avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, Data.ani.BigScreen_MiddleAvatar_In.duration);
				avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, Data.ani.BigScreen_MiddleAvatar_Anim.delay);
				avatars[0].PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, Data.ani.BigScreen_MiddleAvatar_Out.delay);
			});

			DOVirtual.DelayedCall(Data.ani.BigScreen_SideAvatars_In.delay, () =>
			{
				for (int i = 1; i < 3; ++i)
				{
					avatars[i].gameObject.SetActive(true);
					avatars[i].PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, Data.ani.BigScreen_SideAvatars_In.duration);
					avatars[i].PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, Data.ani.BigScreen_SideAvatars_Out.delay);
				}
			});

			DOVirtual.DelayedCall(2f,()=>
			{
				panel.DOAnchorPos(panelRestPos - new Vector3(0, 100, 0), Data.ani.BigScreen_Panel_out.duration).SetCurve(Data.ani.BigScreen_Panel_out, "y");
				panel.GetComponent<CanvasGroup>().DOFade(0, Data.ani.BigScreen_Panel_out.duration).SetCurve(Data.ani.BigScreen_Panel_out, "alpha")
				.OnComplete(()=>
				{
					DOVirtual.DelayedCall(0.25f,()=>
					{
						// Does nothing if the state has already left loading.
						if(UiManager.current.state == Ui.eState.loading)
						{
							// If setup is already done, it navigates; otherwise it shows the
							// spinner and sets seenAnim so OnExclusionListLoaded navigates
							// instead.
							if(initedPlugins)
							{
								GotoFirstScreen();
							}
							else
							{
								UiManager.overlay.spinner.Open(false, true, Data.copy.ui_createProfile_spinner_logIn);
								seenAnim = true;
							}
						}
					});
				});
			});
		});
	}// End of function IEnter

	void OnServerManualInit(DServerApi item, int error)
	{
		// The error is kept for Exit so it is shown only after the screen is left.
		loginError = error;
		// A pending cast-device report is sent first and the exclusion list is fetched afterwards;
		// otherwise the list is fetched at once.
		if (Settings.attemptingToConnectToCC)
		{
			Data.serverApi.chromecastReport.Call(OnDataSentToExclusionList, Settings.CollectExclusionInfo());
		}
		else
		{
			Data.serverApi.chromecastExclusions.Call(OnExclusionListLoaded);
		}
	}//End of function OnServerManualInit

	void OnDataSentToExclusionList(DServerApi item, int error)
	{
		// The flag is cleared whatever the report's result.
		Settings.attemptingToConnectToCC = false;
		Data.serverApi.chromecastExclusions.Call(OnExclusionListLoaded);
	}//End of function OnDataSentToExclusionList

	void OnExclusionListLoaded(DServerApi item, int error)
	{
		// The list is applied only on success (-1), but navigation goes on either way.
		if (error == -1)
		{
			Settings.loadedDeviceExclusionList = true;
			Settings.ProcessExclusionList(item.GetList("exclusions"));
		}

		if (seenAnim)
		{
			GotoFirstScreen();
		}
		else
		{
			initedPlugins = true;
		}
	}//End of function OnExclusionListLoaded

	void GotoFirstScreen()
	{
		Data.music.music_menu.PlayMusic();

		UiManager.overlay.spinner.Close();
		// A logged-in adult who has not yet been asked about notifications goes to the
		// notifications screen, any other logged-in user goes home, and a user who is not logged
		// in goes to the age screen.
		if (RiskUser.isLoggedIn)
		{
			if (!RiskUser.hasRequestedNotifications && RiskUser.IsAdult)
			{
				UiManager.Goto(Ui.eState.welcomeNotifications);
			}
			else
			{
				UiManager.Goto(Ui.eState.home);
			}
		}
		else
		{
			UiManager.Goto(Ui.eState.age);
		}
	}//End of function GotoFirstScreen
	#endregion
}
