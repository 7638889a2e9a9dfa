/*
 * Welcome screen showing the player's starting tokens. Init caches the title, the two description
 * texts, the glow and the token animation, along with each text's resting position and canvas
 * group. Enter fills in the name and token count, turns the glow in, starts the text drops,
 * schedules the next button, logs tracking and starts the token. EnterAnim runs the drops again
 * with per-element delays. Next stops the token and sends adults to the notifications step, while
 * others finish registration and go home.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UI;

[RequireComponent(typeof(UIScreen))]
public class Ui_welcomeTokens : Ui
{
	CmpTranslate welcomeTextTranslate;
	CmpTranslate welcomeTextTopTranslate;
	Transform trCoin;
	
	CmpToken token;

	RectTransform glow;

	Tweener glowRotTween;
	bool canSpinGlow;

	/// <summary>
	/// Degrees added in each Update call once canSpinGlow is set, so the speed follows the frame
	/// rate.
	/// </summary>
	float rotationSpeed = -0.125f;
	public float glowSpinInAngle = 90;

	/// <summary>
	/// These delays, in seconds, are used only by EnterAnim, while the tweens started in Enter have
	/// no delay.
	/// </summary>
	public float titleDelay, topTextDelay, bottomTextDelay;
	public float nextButtonDelay;

	public float txtVertOffset = 50f;

	RectTransform trTitle, trDescTop, trDesBot;
	Vector3 titleInitial, descTopInitial, descBotInitial;
	CanvasGroup titleCGroup, descTopCGroup, descBotCGroup;

	public Ui_welcomeTokens() : base(eState.welcomeTokens, false, false)
	{}

	public override void Init()
	{
		base.Init();

		trCoin = gameObject.transform.Find("coin");
		welcomeTextTranslate = Get<CmpTranslate>("txtTitle");
		welcomeTextTopTranslate = Get<CmpTranslate>("txtHaveTokens");

		trTitle = Ui_BaseCore.Get<RectTransform>(gameObject, "txtTitle");
		trDescTop = Ui_BaseCore.Get<RectTransform>(gameObject, "txtHaveTokens");
		trDesBot = Ui_BaseCore.Get<RectTransform>(gameObject, "txtGivenTokens");
		glow = Ui_BaseCore.Get<RectTransform>(gameObject, "glow");
		titleInitial = trTitle.anchoredPosition;
		descTopInitial = trDescTop.anchoredPosition;
		descBotInitial = trDesBot.anchoredPosition;
		titleCGroup = trTitle.GetComponent<CanvasGroup>();
		descTopCGroup = trDescTop.GetComponent<CanvasGroup>();
		descBotCGroup = trDesBot.GetComponent<CanvasGroup>();

		token = Ui_BaseCore.Get<CmpToken>(gameObject, "CmpToken");
	}

	public override void Enter()
	{
		base.Enter();

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);

        UiManager.background.ToggleGlow(false);
		UiManager.overlay.cast.SetVisible(false);

		welcomeTextTranslate.SetParam(0, RiskUser.DisplayName);
		welcomeTextTopTranslate.SetParam(0, UiManager.overlay.tokens.GetTokens().ToString());
		// A count of exactly 1 leaves the suffix empty; 0 or 3 give "s", so 3 tokens set the
		// params "3" and "s".
		welcomeTextTopTranslate.SetParam(1, UiManager.overlay.tokens.GetTokens() == 1 ? string.Empty : "s");

		Image glow_img = glow.GetComponent<Image>() as Image;

		// The alpha is set to 0 first so the glow always fades in from invisible.
		glow_img.color = new Color(glow_img.color.r, glow_img.color.g, glow_img.color.b, 0);
		glow_img.DOFade(1, Data.ani.tokenGlowPopIn.duration).SetCurve(Data.ani.tokenGlowPopIn, "alpha", 0);
		
		// This holds Update's free spin until the intro rotation completes through OnComplete.
		canSpinGlow = false;

		glow.localEulerAngles = Vector3.zero;
		glow.DOLocalRotate(
		  new Vector3(0, 0, glowSpinInAngle),
		  Data.ani.tokenGlowPopIn.duration,
		  RotateMode.FastBeyond360)
		    .SetCurve(Data.ani.tokenGlowPopIn, "rot", 0)
		    .OnComplete(() => canSpinGlow = true);

		// Each text starts txtVertOffset (50 by default) above its cached position with alpha 0,
		// then drops and fades over tokenTextDrop's duration.
		trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
		trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration)
		       .SetCurve(Data.ani.tokenTextDrop, "y", 0);

		titleCGroup.alpha = 0;
		titleCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		           .SetCurve(Data.ani.tokenTextDrop, "alpha", 0);

		trDescTop.anchoredPosition = descTopInitial + new Vector3(0, txtVertOffset, 0);
		trDescTop.DOAnchorPos(descTopInitial, Data.ani.tokenTextDrop.duration)
		      .SetCurve(Data.ani.tokenTextDrop, "y", 0);

		descTopCGroup.alpha = 0;
		descTopCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		          .SetCurve(Data.ani.tokenTextDrop, "alpha", 0);


		trDesBot.anchoredPosition = descBotInitial + new Vector3(0, txtVertOffset, 0);
		trDesBot.DOAnchorPos(descBotInitial, Data.ani.tokenTextDrop.duration)
		      .SetCurve(Data.ani.tokenTextDrop, "y", 0);

		descBotCGroup.alpha = 0;
		descBotCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		          .SetCurve(Data.ani.tokenTextDrop, "alpha", 0);

		// The next button appears after tokenPop's duration, and EnterAnim also schedules it after
		// nextButtonDelay, so whichever call runs first shows it.
		DOVirtual.DelayedCall(Data.ani.tokenPop.duration, ()=> SetNextButtonVisibility(true ));

		Data.tracking.t_Welcome.LogScreen(
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		);

		Data.audio.sfx_UiTokenWelcome.Play();
		token.Begin();
	}

	public override void EnterAnim()
	{
		base.EnterAnim();

		// The same reset and tween as in Enter, now delayed, so titleDelay, topTextDelay and
		// bottomTextDelay stagger the three texts.
		trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
		trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration)
		       .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		       .SetDelay(titleDelay);

		titleCGroup.alpha = 0;
		titleCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		           .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		           .SetDelay(titleDelay);

		trDescTop.anchoredPosition = descTopInitial + new Vector3(0, txtVertOffset, 0);
		trDescTop.DOAnchorPos(descTopInitial, Data.ani.tokenTextDrop.duration)
		      .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		      .SetDelay(topTextDelay);

		descTopCGroup.alpha = 0;
		descTopCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		          .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		          .SetDelay(topTextDelay);
		

		trDesBot.anchoredPosition = descBotInitial + new Vector3(0, txtVertOffset, 0);
		trDesBot.DOAnchorPos(descBotInitial, Data.ani.tokenTextDrop.duration)
		      .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		      .SetDelay(bottomTextDelay);

		descBotCGroup.alpha = 0;
		descBotCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		          .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		          .SetDelay(bottomTextDelay);

		DOVirtual.DelayedCall(nextButtonDelay, ()=> SetNextButtonVisibility(true ));
	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		base.Exit(stateNext, isCloseTray);
	}

	public override void OnNextButtonPressed()
	{
		base.OnNextButtonPressed();
		// The token animation is stopped before the screen changes, and the background glow that
		// Enter switched off is turned back on.
		token.Kill();
        
        UiManager.background.ToggleGlow(true);
        
        // Adults finish registration later, in the notifications step; everyone else skips that
        // step, so registration is completed here.
        if (RiskUser.IsAdult) UiManager.Goto(eState.welcomeNotifications, true);
        else // don't get push notifications
        {
            RiskUser.SetRegistrationComplete();
            UiManager.Goto(eState.home, false);
        }
	}

	protected override void Update()
	{
		base.Update();

		// Spin glow
		if (canSpinGlow)
			glow.Rotate(Vector3.forward, rotationSpeed);
	}

	public override void AndroidBackButton()
	{
		// The Android back button quits the app rather than going back during registration.
		QuitApp();
	}
}
