/*
 * Builds the front overlay UI: Init creates the popup, tooltip, title, tokens, cast and spinner
 * modules, then wires the help, next and back buttons. The next and back buttons slide
 * horizontally with DOTween, and SetButtonVisibility is the only place that moves them. Their
 * click handlers act only when no UI transition is running and the button sits exactly at its
 * resting position, so clicks during a slide or while hidden are ignored. The visibility flags
 * record the requested state as soon as a slide starts, not when it ends.
 */
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityButton = UnityEngine.UI.Button;
using UnityEngine.EventSystems;

////////////////////////////////////////////////////////
// This class is a Monobehavior that represents the front overlay UI
///////////////////////////////////////////////////////

public class OverlayScreen: BaseScreen
{
    public OverlayPopup popup;
    public OverlayTooltip tooltip;
    public OverlayTitle title;
    public OverlayTokens tokens;
    public OverlayCastButton cast;
    public OverlaySpinner spinner;

    public HoverButton btnHelp;
    DepressButton btnNext, btnBack;
    RectTransform btnNextRt, btnBackRt;
    Tweener nextTween, backTween;
    public DepressButton BtnNext { get { return btnNext; } }
    public DepressButton BtnBack { get { return btnBack; } }
    /// <summary>
    /// Set as soon as a slide begins, so it can read true while the button is still moving in.
    /// </summary>
    public bool isNextVisible { get; private set; }
    public bool isBackVisible { get; private set; }

    RectTransform nextArrow;
    Tweener nextArrowTween;

    //---------------------------
    // Natives
    //---------------------------
    public OverlayScreen() : base(eState.overlay, true, false)
    {
    }

    //------------------------------
    // Init
    //------------------------------
    public override void Init()
    {
        base.Init();

        ////////////////////////
        //Modules are the key elements
        ////////////////////////
        popup = CreateModule<OverlayPopup>("groupPopup");
        tooltip = CreateModule<OverlayTooltip>("groupTooltip");
        title = CreateModule<OverlayTitle>("groupTitle");
        tokens = CreateModule<OverlayTokens>("groupTokens");
        cast = CreateModule<OverlayCastButton>("groupCast");
        spinner = CreateModule<OverlaySpinner>("groupSpinner");

        ////////////////////////
        // Buttons
        ////////////////////////
        popup.canAutoScroll = false;
        // Every overlay module has auto-scroll turned off.
        tooltip.canAutoScroll = false;
        title.canAutoScroll = false;
        tokens.canAutoScroll = false;
        cast.canAutoScroll = false;
        spinner.canAutoScroll = false;

        btnHelp = Get<HoverButton>("btnHelp");
        btnHelp.hover.scaleHover = 1.75f;
        btnHelp.hover.scalePulse = 2f;
        btnHelp.hover.canTriggerAutoscroll = false;
        btnHelp.onClick.AddListener(OnHelp);

        btnNext = Get<DepressButton>("btnNext");
        btnNextRt = btnNext.GetComponent<RectTransform>();
        btnNext.hover.selectedGraphic = btnNext.GetComponent<Image>();
        btnNext.hover.canTriggerAutoscroll = false;
        btnNext.onClick.AddListener(() => 
        {
            if (!UIManager.IsTransitioning)
            {
                // The slide-in tween ends at x = 50, so this holds only after it has fully
                // finished; mid-slide or hidden (x = 250) clicks do nothing.
                if (btnNextRt.anchoredPosition.x == 50)
                {
                    Data.audio.sfx_UiNextButton.Play();
                    UIManager.current.OnNextButtonPressed();
                }
            }
        });

        btnBack = Get<DepressButton>("btnBack");
        btnBackRt = btnBack.GetComponent<RectTransform>();
        btnBack.hover.selectedGraphic = btnBack.GetComponent<Image>();
        btnBack.hover.canTriggerAutoscroll = false;
        btnBack.onClick.AddListener(() =>
        {
            if (!UIManager.IsTransitioning)
            {
                // Mirror of the next button: the resting x is -50 and the hidden x is -250.
                if (btnBackRt.anchoredPosition.x == -50)
                {
                    Data.audio.sfx_UiBackButton.Play();
                    UIManager.current.OnBackButtonPressed();
                }
            }
        });

        // Arrow graphic inside the next button, animated in a loop while that button is shown.
        nextArrow = Get<RectTransform>("btnNext/under/button/arrow");

        ////////////////////////
        //Tutorial
        ////////////////////////

        var img = tokens.go.GetComponent<UnityButton>();
        img.onClick.AddListener(() =>
        {
        });

        ExtentionsTransform.SetRect(tooltip.rectTransform, 0, 0, 0, 0);

        // Both flags start true so the two calls below pass the visible != current check and
        // actually slide the buttons off and deactivate them.
        isNextVisible = true;
        isBackVisible = true;
        SetButtonVisibility(true, false);
        SetButtonVisibility(false, false);
        // Each SetAsFirstSibling moves its object to index 0, so the final order is btnNext,
        // btnBack, cast, drawn behind the other overlay children.
        cast.go.transform.SetAsFirstSibling();
        btnBack.transform.SetAsFirstSibling();
        btnNext.transform.SetAsFirstSibling();

        Destroy(Get<Transform>("EdgeOfGameScreen").gameObject);
    }

    //----------------------
    // Callbacks
    //---------------------
    void OnApplicationPause(bool paused)
    {
        // tokens is only assigned in Init, so a pause event arriving before Init is skipped.
        if (tokens != null)
        {
            tokens.SetApplicationPaused(paused);
        }
    }

    public void SetHelpVisible(bool visible)
    {
        btnHelp.gameObject.SetActive(visible);

        if (visible)
        {
            (btnHelp.transform as RectTransform).anchoredPosition = new Vector2(cast.IsVisible ? -150 : -25, -25);
        }
    }

    /// <summary>
    /// next picks the button; repeat calls with the current state return early, so a slide is never
    /// restarted for the same target.
    /// </summary>
    public void SetButtonVisibility(bool next, bool visible)
    {
        if (next)
        {
            if (visible != isNextVisible)
            {
                isNextVisible = visible;

                // Killing the running tween lets a reversal mid-slide start from the current
                // position instead of fighting the old tween.
                if (nextTween != null) nextTween.Kill();

                if (visible)
                {
                    btnNextRt.gameObject.SetActive(true);
                    nextTween = btnNextRt.DOAnchorPos(new Vector2(50, 0), 0.25f).OnComplete(() => nextTween = null);
                    
                    // The looping arrow tween is built once, starting from x = -25, then only
                    // paused and resumed on later show and hide calls.
                    if(nextArrowTween == null)
                    {
                        nextArrow.localPosition = new Vector3(-25, 5, 0);
                        // SetLoops(-1) repeats without end, using the duration and curve from
                        // Data.ani.nextButton.
                        nextArrowTween = nextArrow.DOLocalMoveX(0, Data.ani.nextButton.duration).SetCurve(Data.ani.nextButton).SetLoops(-1);
                    }
                    else
                    {
                        nextArrowTween.Play();
                    }
                }
                else
                {
                    // The button slides off to x = 250 and is deactivated only when the slide
                    // completes, so the exit animation stays visible.
                    nextTween = btnNextRt.DOAnchorPos(new Vector2(250, 0), 0.25f).OnComplete(() =>
                    {
                        btnNextRt.gameObject.SetActive(false);
                        nextTween = null;
                    });
                    nextArrowTween.Pause();
                }
            }
        }
        else
        {
            if (visible != isBackVisible)
            {
                isBackVisible = visible;

                if (backTween != null)
                {
                    backTween.Kill();
                    backTween = null;
                }

                if (visible)
                {
                    btnBackRt.gameObject.SetActive(true);
                    backTween = btnBackRt.DOAnchorPos(new Vector2(-50, 0), 0.25f).OnComplete(() => backTween = null);
                }
                else
                {
                    // Deactivation waits for the slide to x = -250 to finish, the same as for the
                    // next button.
                    backTween = btnBackRt.DOAnchorPos(new Vector2(-250, 0), 0.25f).OnComplete(() =>
                    {
                        btnBackRt.gameObject.SetActive(false);
                        backTween = null;
                    });
                }
            }
        }
    }

    public void FadeScreen(bool isVisible, float duration = 0.5f, float delay = 0)
    {
        // Fades trayBkg using the trayOpen curve when showing and trayClose when hiding, passing
        // the delay through.
        DoFade(trayBkg, isVisible, isVisible ? Data.ani.trayOpen : Data.ani.trayClose, "fade", delay);
    }

    //------------------------
    // Callbacks - Native
    //------------------------

    private void OnHelp()
    {
        // Help handling is left to UIManager.
        UIManager.current.OnHelpPressed();
    }
}
