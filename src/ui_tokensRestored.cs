/*
 * Screen shown when tokens are restored. Init caches the title, description and OK button with
 * their resting positions and canvas groups. Enter dims the background glow, cancels the token
 * notification, makes the title plural from lastTokensSpent, fades and turns the glow in, and
 * starts the token animation. EnterAnim drops each block from above its resting place while fading
 * it in, staggered by three delays, and focuses OK as its fade starts. Update spins the glow once
 * its intro turn ends. OK stops the token, restores the background glow and leaves the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UI;

[RequireComponent(typeof(UIScreen))]
public class Ui_tokensRestored : Ui
{
	/// <summary>
	/// Only values above 1 add the "s" to the title, so 0 and 1 both give the singular text.
	/// </summary>
	public static int lastTokensSpent = 0;

	CmpTranslate titleTranslate;
	RectTransform glow;

	Tweener glowRotTween;
	bool canSpinGlow;

	/// <summary>
	/// Degrees added in each Update call, so the spin speed depends on the frame rate.
	/// </summary>
	float rotationSpeed = -0.125f;
	public float glowSpinInAngle = 90;

	public float titleDelay = 1f;
	public float textDelay = 1.5f;
	public float buttonDelay = 2f;

	public float txtVertOffset = 50f;

	RectTransform trTitle, trDesc, trBtn;
	Vector3 titleInitial, descInitial, btnInitial;
	CanvasGroup titleCGroup, descCGroup, btnCGroup;

	CmpToken token;

	public Ui_tokensRestored() : base(eState.tokensRestored, false, false)
	{}

	public override void Init()
	{
		base.Init();

		titleTranslate = Get<CmpTranslate>("txtTitle");

		HoverButton okBtn = Get<HoverButton>("btnOk");
		okBtn.hover.selectedGraphic = okBtn.GetComponent<Image>();
		okBtn.onClick.AddListener(() =>
		                              {
				token.Kill();
				Data.audio.sfx_UiGreenTickButton.Play();
				UiManager.background.ToggleGlow(true);
				// When the screen came from loading, it goes to home rather than back to the
				// loading state.
				if (UiManager.last == eState.loading) UiManager.Goto(eState.home);
				else UiManager.Back();
			});

		trTitle = Ui_BaseCore.Get<RectTransform>(gameObject, "txtTitle");
		trDesc = Ui_BaseCore.Get<RectTransform>(gameObject, "txtHaveTokens");
		trBtn = Ui_BaseCore.Get<RectTransform>(gameObject, "btnOk");
		// Positions are captured once here so that EnterAnim can offset from them and return to
		// them on every entry.
		titleInitial = trTitle.anchoredPosition;
		descInitial = trDesc.anchoredPosition;
		btnInitial = trBtn.anchoredPosition;
		titleCGroup = trTitle.GetComponent<CanvasGroup>();
		descCGroup = trDesc.GetComponent<CanvasGroup>();
		btnCGroup = trBtn.GetComponent<CanvasGroup>();

		token = Ui_BaseCore.Get<CmpToken>(gameObject, "CmpToken");
		glow = Get<RectTransform>("glow");
	}

	public override void Enter()
	{
		base.Enter();

		UiManager.background.ToggleGlow(false);
		UiManager.background.SetBgColor(Data.packs.classic.bgColor);
		UiManager.overlay.cast.SetVisible(false);

		Settings.goToTokensRestored = false;
		LocalNotificationManager.CancelTokensNotification();

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);

		titleTranslate.SetParam(0, lastTokensSpent > 1 ? "s" : string.Empty);

		Image glow_img = glow.GetComponent<Image>() as Image;

		// The alpha is set to 0 first so the fade always starts from invisible, even on later
		// visits.
		glow_img.color = new Color(glow_img.color.r, glow_img.color.g, glow_img.color.b, 0);
		glow_img.DOFade(1, Data.ani.tokenGlowPopIn.duration).SetCurve(Data.ani.tokenGlowPopIn, "alpha", 0);

		// The free spin in Update is held off until the intro rotation finishes, so the two never
		// drive the glow at the same time.
		canSpinGlow = false;

		glow.localEulerAngles = Vector3.zero;
		glow.DOLocalRotate(
		  new Vector3(0, 0, glowSpinInAngle),
		  Data.ani.tokenGlowPopIn.duration,
		  RotateMode.FastBeyond360)
		    .SetCurve(Data.ani.tokenGlowPopIn, "rot", 0)
		    .OnComplete(() => canSpinGlow = true);

		Data.tracking.t_Tokens_Replensihed.LogScreen(
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		);

		Data.audio.sfx_UiTokenAwarded.Play();
		hoverManager.glow.Clear();
		token.Begin();
	}

	public override void EnterAnim()
	{
		base.EnterAnim();

		// With the defaults, the title starts 50 units above its resting place, waits 1s, then
		// drops back; the description waits 1.5s and the button 2s.
		trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
		trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration)
		       .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		       .SetDelay(titleDelay);

		trDesc.anchoredPosition = descInitial + new Vector3(0, txtVertOffset, 0);
		trDesc.DOAnchorPos(descInitial, Data.ani.tokenTextDrop.duration)
		      .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		      .SetDelay(textDelay);

		trBtn.anchoredPosition = btnInitial + new Vector3(0, txtVertOffset, 0);
		trBtn.DOAnchorPos(btnInitial, Data.ani.tokenTextDrop.duration)
		     .SetCurve(Data.ani.tokenTextDrop, "y", 0)
		     .SetDelay(buttonDelay);

		titleCGroup.alpha = 0;
		titleCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		           .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		           .SetDelay(titleDelay);

		descCGroup.alpha = 0;
		descCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		          .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		          .SetDelay(textDelay);

		btnCGroup.alpha = 0;
		btnCGroup.DOFade(1, Data.ani.tokenTextDrop.duration)
		         .SetCurve(Data.ani.tokenTextDrop, "alpha", 0)
		         .SetDelay(buttonDelay)
		         .OnStart(() => hoverManager.SetFocus(Get<HoverButton>("btnOk")));
	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		// The cast overlay hidden in Enter is shown again before the base exit runs.
		UiManager.overlay.cast.SetVisible(true);
		base.Exit(stateNext, isCloseTray);
	}

	protected override void Update()
	{
		base.Update();

		// Spin glow
		if (canSpinGlow)
			glow.Rotate(Vector3.forward, rotationSpeed);
	}
}
