/*
 * Shows the welcome screen with the player's name and token count. Init caches the coin, two
 * translations, three text transforms with start positions and canvas groups, the glow and the
 * token. Enter fills the name and count, starts the glow fade and spin-in, and drops the texts
 * with no delay. It shows next after the token pop duration. EnterAnim replays the drop with
 * per-element delays and shows next after nextButtonDelay. Next sends adults to notifications and
 * completes registration for others.
 */
using DG.Tweening; using UnityEngine;

public class WelcomeTokensScreen : BaseScreen {

    public WelcomeTokensScreen() : base(eState.welcomeTokens, false, false) {
    }

    private TranslationComponent welcomeTextTranslate;
    private TranslationComponent welcomeTextTopTranslate;
    /// <summary>
    /// Degrees added each frame in Update, so the speed follows the frame rate. At 60 frames per
    /// second this is 7.5 degrees per second.
    /// </summary>
    private float rotationSpeed = -0.125f;

    public float glowSpinInAngle = 90f;
    private Transform trCoin;
    private Token token;
    private RectTransform glow;
    private Tweener glowRotTween;
    private bool canSpinGlow;

    /// <summary>
    /// Seconds before each element's drop and fade begin in EnterAnim. They are 0 unless set in the
    /// inspector, and at 0 everything starts together.
    /// </summary>
    public float titleDelay, topTextDelay, bottomTextDelay, nextButtonDelay;
    public float txtVertOffset = 50f;
    private RectTransform trTitle;
    private RectTransform trDescTop;
    private RectTransform trDesBot;
    private Vector3 titleInitial;
    private Vector3 descTopInitial;
    private Vector3 descBotInitial;
    private CanvasGroup titleCGroup;
    private CanvasGroup descTopCGroup;
    private CanvasGroup descBotCGroup;

    public override void Init() {
        base.Init();
        trCoin = gameObject.transform.Find("coin");
        welcomeTextTranslate = Get<TranslationComponent>("txtTitle");
        welcomeTextTopTranslate = Get<TranslationComponent>("txtHaveTokens");
        trTitle = BaseCore.Get<RectTransform>(gameObject, "txtTitle");
        trDescTop = BaseCore.Get<RectTransform>(gameObject, "txtHaveTokens");
        trDesBot = BaseCore.Get<RectTransform>(gameObject, "txtGivenTokens");
        glow = BaseCore.Get<RectTransform>(gameObject, "glow");

        titleInitial = trTitle.anchoredPosition;
        descTopInitial = trDescTop.anchoredPosition;
        descBotInitial = trDesBot.anchoredPosition;

        titleCGroup = trTitle.GetComponent<CanvasGroup>();
        descTopCGroup = trDescTop.GetComponent<CanvasGroup>();
        descBotCGroup = trDesBot.GetComponent<CanvasGroup>();

        token = BaseCore.Get<Token>(gameObject, "CmpToken");
    }

    public override void Enter() {
        base.Enter();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);
        UIManager.background.ToggleGlow(false);
        UIManager.overlay.cast.SetVisible(false);

        welcomeTextTranslate.SetParam(0, RiskUser.DisplayName);
        welcomeTextTopTranslate.SetParam(0, UIManager.overlay.tokens.GetTokens().ToString());
        // The token count is read again here. 1 gives no suffix, and any other count, including 0,
        // gives "s".
        welcomeTextTopTranslate.SetParam(1, (UIManager.overlay.tokens.GetTokens() == 1 ? string.Empty : "s"));

        var image = glow.GetComponent<UnityEngine.UI.Image>();
        // Alpha is forced to 0 while the RGB is kept, so every entry restarts the glow pop-in from
        // invisible.
        image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
        image.DOFade(1f, Data.ani.tokenGlowPopIn.duration).SetCurve(Data.ani.tokenGlowPopIn, "alpha");

        // Spinning stops and the angle resets so that Update does not rotate the glow during the
        // spin-in tween. OnComplete turns spinning back on after the glow reaches glowSpinInAngle.
        canSpinGlow = false;
        glow.localEulerAngles = Vector3.zero;
        glow.DOLocalRotate(new Vector3(0f, 0f, glowSpinInAngle), Data.ani.tokenGlowPopIn.duration, RotateMode.FastBeyond360)
            .SetCurve(Data.ani.tokenGlowPopIn, "rot").OnComplete(() => { canSpinGlow = true; });

        // Each element is snapped up by txtVertOffset and made invisible, then tweened down and
        // faded in. EnterAnim repeats this same reset with delays.
        trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
        trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "y");
        titleCGroup.alpha = 0f;
        titleCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha");

        trDescTop.anchoredPosition = descTopInitial + new Vector3(0, txtVertOffset, 0);
        trDescTop.DOAnchorPos(descTopInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y");
        descTopCGroup.alpha = 0f;
        descTopCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha");

        trDesBot.anchoredPosition = descBotInitial + new Vector3(0, txtVertOffset, 0);
        trDesBot.DOAnchorPos(descBotInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y");
        descBotCGroup.alpha = 0f;
        descBotCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha");

        // This timer is separate from the nextButtonDelay one in EnterAnim, and either may show
        // the next button first.
        DOVirtual.DelayedCall(Data.ani.tokenPop.duration, () => { SetNextButtonVisibility(true); });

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
        trTitle.anchoredPosition = titleInitial + new Vector3(0, txtVertOffset, 0);
        trTitle.DOAnchorPos(titleInitial, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(titleDelay);
        titleCGroup.alpha = 0f;
        titleCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(titleDelay);

        trDescTop.anchoredPosition = descTopInitial + new Vector3(0, txtVertOffset, 0);
        trDescTop.DOAnchorPos(descTopInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(topTextDelay);
        descTopCGroup.alpha = 0f;
        descTopCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(topTextDelay);

        trDesBot.anchoredPosition = descBotInitial + new Vector3(0, txtVertOffset, 0);
        trDesBot.DOAnchorPos(descBotInitial, Data.ani.tokenTextDrop.duration).
            SetCurve(Data.ani.tokenTextDrop, "y").SetDelay(bottomTextDelay);
        descBotCGroup.alpha = 0f;
        descBotCGroup.DOFade(1f, Data.ani.tokenTextDrop.duration).SetCurve(Data.ani.tokenTextDrop, "alpha").SetDelay(bottomTextDelay);

        DOVirtual.DelayedCall(nextButtonDelay, () => { SetNextButtonVisibility(true); });
    }

    public override void Exit(eState stateNext, bool isCloseTray) {
        base.Exit(stateNext, isCloseTray);
    }

    public override void OnNextButtonPressed() {
        base.OnNextButtonPressed();
        // Stops the token animation before leaving and turns back on the background glow that
        // Enter switched off.
        token.Kill();
        UIManager.background.ToggleGlow(true);

        // Adults go on to notification opt-in, which completes registration there. Everyone else
        // completes registration here and goes straight home.
        if (RiskUser.IsAdult)
            UIManager.Goto(eState.welcomeNotifications, true, true);
        else {
            RiskUser.SetRegistrationComplete();
            UIManager.Goto(eState.home, false, true);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Continuous spin runs only after the spin-in tween has completed.
        if(canSpinGlow) glow.Rotate(Vector3.forward, rotationSpeed);
    }

    public override void AndroidBackButton()
    {
        QuitApp();
    }
}
