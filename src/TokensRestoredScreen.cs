/*
 * Shows the screen that appears when tokens are restored. Init caches the title translation, the
 * title, description and OK button transforms with their start positions and canvas groups, the
 * token component and the glow. It also wires OK to stop the token, re-enable the background glow
 * and leave. Enter clears the restore flag and its notification, sets the title's plural parameter
 * and starts the glow fade and spin-in. EnterAnim drops and fades in the three elements with
 * staggered delays, and Update spins the glow once the spin-in ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TokensRestoredScreen : BaseScreen {

    public static int lastTokensSpent;
    
    private TranslationComponent titleTranslate;
    /// <summary>
    /// Degrees added each frame in Update, so the spin speed follows the frame rate. At 60 frames
    /// per second this is 7.5 degrees per second.
    /// </summary>
    private float rotationSpeed = -0.125f;
    public float glowSpinInAngle = 90f;
    private RectTransform glow;
    private Tweener glowRotTween;
    private bool canSpinGlow;

    public float titleDelay = 1f;
    public float textDelay = 1.5f;
    public float buttonDelay = 2f;
    /// <summary>
    /// Height above the start position from which each element drops. With 50, the title starts 50
    /// units higher and slides down to titleInitial.
    /// </summary>
    public float txtVertOffset = 50f;
    private RectTransform trTitle;
    private RectTransform trDesc;
    private RectTransform trBtn;
    private Vector3 titleInitial;
    private Vector3 descInitial;
    private Vector3 btnInitial;
    private CanvasGroup titleCGroup;
    private CanvasGroup descCGroup;
    private CanvasGroup btnCGroup;

    private Token token;

    public TokensRestoredScreen() : base(eState.tokensRestored, false, false) {
    }
    public override void Init() {
        base.Init();
        titleTranslate = Get<TranslationComponent>("txtTitle");

        var btnOk = Get<HoverButton>("btnOk");
        btnOk.hover.selectedGraphic = btnOk.GetComponent<Image>();
        btnOk.onClick.AddListener(() => {
            token.Kill();
            Data.audio.sfx_UiGreenTickButton.Play();
            UIManager.background.ToggleGlow(true);
            // When the previous state is loading, OK goes to home instead of calling Back.
            if (UIManager.last == eState.loading)
                UIManager.Goto(eState.home, false, true);
            else
                UIManager.Back();

        });

        trTitle = BaseCore.Get<RectTransform>(gameObject, "txtTitle");
        trDesc = BaseCore.Get<RectTransform>(gameObject, "txtHaveTokens");
        trBtn = BaseCore.Get<RectTransform>(gameObject, "btnOk");
        // Start positions are captured once here. EnterAnim offsets from them on every entry, so
        // each element lands back at its layout position.
        titleInitial = trTitle.anchoredPosition;
        descInitial = trDesc.anchoredPosition;
        btnInitial = trBtn.anchoredPosition;

        titleCGroup = trTitle.GetComponent<CanvasGroup>();
        descCGroup = trDesc.GetComponent<CanvasGroup>();
        btnCGroup = trBtn.GetComponent<CanvasGroup>();

        token = BaseCore.Get<Token>(gameObject, "CmpToken");
        glow = Get<RectTransform>("glow");
    }

    public override void Enter() {
        base.Enter();
        UIManager.background.ToggleGlow(false);
        UIManager.background.SetBgColor(Data.packs.classic.bgColor);
        UIManager.overlay.cast.SetVisible(false);

        Settings.goToTokensRestored = false;
        LocalNotificationManager.CancelTokensNotification();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);

        // The suffix is "s" only when more than one token was spent, so 1 or 0 gives the singular
        // form.
        titleTranslate.SetParam(0, lastTokensSpent > 1 ? "s" : string.Empty);

        var image = glow.GetComponent<Image>();
        // Alpha is forced to 0 while the RGB is kept, so every entry restarts the glow pop-in from
        // invisible.
        image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
        image.DOFade(1f, Data.ani.tokenGlowPopIn.duration).SetCurve(Data.ani.tokenGlowPopIn, "alpha");

        // Spinning stops and the angle resets so that Update does not rotate the glow during the
        // spin-in tween. OnComplete turns spinning back on after the glow reaches glowSpinInAngle.
        canSpinGlow = false;
        glow.localEulerAngles = Vector3.zero;
        // FastBeyond360 rotates through the full angle given rather than taking the shortest path.
        glow.DOLocalRotate(new Vector3(0f, 0f, glowSpinInAngle), Data.ani.tokenGlowPopIn.duration, RotateMode.FastBeyond360).SetCurve(Data.ani.tokenGlowPopIn, "rot").OnComplete(() => {
            canSpinGlow = true;
        });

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
        trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
        trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration)
            .SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(titleDelay);

        trDesc.anchoredPosition = descInitial + new Vector3(0, txtVertOffset, 0);
        trDesc.DOAnchorPos(descInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(textDelay);

        trBtn.anchoredPosition = btnInitial + new Vector3(0, txtVertOffset, 0);
        trBtn.DOAnchorPos(btnInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(buttonDelay);

        titleCGroup.alpha = 0f;
        titleCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(titleDelay);
        descCGroup.alpha = 0f;
        descCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(textDelay);
        btnCGroup.alpha = 0f;
        // Focus moves to OK only when its fade starts, after buttonDelay, so hover focus lands on
        // it as it begins to appear.
        btnCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(buttonDelay).OnStart(() => {
                hoverManager.SetFocus(Get<HoverButton>("btnOk")); 
            });
    }

    public override void Exit(eState stateNext, bool isCloseTray) {
        // Shows the cast overlay again, since Enter hid it, before the base exit runs.
        UIManager.overlay.cast.SetVisible(true);
        base.Exit(stateNext, isCloseTray);
    }

    protected override void Update()
    {
        base.Update();
        if (canSpinGlow) glow.Rotate(Vector3.forward, rotationSpeed);
    }
}
