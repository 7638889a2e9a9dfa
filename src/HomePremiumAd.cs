/*
 * Shows a premium upsell panel that slides up and hides the token and cast overlays while it is
 * open. Init caches the parts, wires the close and buy buttons and leaves everything hidden. Open
 * slides the panel in, and Update spins the glow only while isOpen is set. Close(true) slides the
 * panel out and then calls Close(false), which resets the canvas and fires the callback given to
 * Open.
 */
using static Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HomePremiumAd : BaseModule
{
  private bool isOpen;
  private CanvasGroup canvasGroup;
  private RectTransform adContainer;
  /// <summary>
  /// Set by Open; the unanimated close path runs it once and then clears it, so a later Close does
  /// not fire it again.
  /// </summary>
  private System.Action onClosed;
  private TranslationComponent title;

  private Transform glowTransform;
  private RectTransform newPremiumMapPanel;
  private GameObject newPremiumTvOSPanel;

  public override void Init()
  {
    base.Init();

    canvasGroup = go.GetComponent<CanvasGroup>();

    canvasGroup.alpha = 0;
    canvasGroup.gameObject.SetActive(false);

    adContainer = Get<RectTransform>(go, "premiumMessage/bkg");
    adContainer.parent.gameObject.SetActive(false);

    title = Get<TranslationComponent>(go, "premiumMessage/bkg/txtTitle");

    DepressButton closeButton = Get<DepressButton>(go, "premiumMessage/bkg/btnClose");
    closeButton.hover.selectedGraphic = closeButton.GetComponent<Image>();
    closeButton.onClick.AddListener(() =>
    {
      tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Close", null, null, null);
      audio.sfx_UiRedCloseButton.Play();
      Close(true);
    });

    Get<Button>(go, "premiumMessage").onClick.AddListener(() =>
    {
      tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Button", "Buy Now", null, null);
      Close(true);
      UIManager.Goto(BaseScreen.eState.store);
    });
    // Unity's event system skips a disabled Button, so clicks on this area go to the
    // premiumMessage button above it, which opens the store.
    Get<Button>(go, "premiumMessage/bkg/btnPremium").enabled = false;

    glowTransform = Get<RectTransform>(go, "premiumMessage/bkg/mask/glow");

    // This event is logged once per Init, not on each Open.
    tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Show", null, null, null);
  }

  public override void Update()
  {
    if (!isOpen)
      return;
    // The glow turns a fixed step each frame, so its spin speed follows the frame rate.
    glowTransform.Rotate(Vector3.forward, -0.125f);
  }

  public void Open(System.Action closedCallback)
  {
    isOpen = true;
    onClosed = closedCallback;
    UIManager.overlay.tokens.SetVisible(false);
    UIManager.overlay.cast.SetVisible(false);

    title.SetParam(0, Data.iap.premium.GetPrice());

    canvasGroup.gameObject.SetActive(true);
    adContainer.parent.gameObject.SetActive(true);
    canvasGroup.blocksRaycasts = true;
    canvasGroup.alpha = 1;
    // The panel starts one and a half of its heights below its resting spot; a 400-unit panel
    // starts at y = -600 and slides to zero.
    adContainer.anchoredPosition = new Vector2(0, -adContainer.rect.height * 1.5f);

    // The canvas stays non-interactable until the slide-in ends, because only this callback turns
    // interaction on.
    adContainer.DOAnchorPos(Vector2.zero, ani.tooltipOpen.duration).SetCurve(ani.tooltipOpen, "move", 0.75f).OnComplete(() =>
    {
      canvasGroup.interactable = true;
    });
  }

  public void Close(bool animate)
  {
    UIManager.overlay.tokens.SetVisible(true);
    UIManager.overlay.cast.SetVisible(true);
    if (animate)
    {
      // The overlays come back at once; the rest of the reset waits for the slide-out to finish.
      adContainer.DOAnchorPos(new Vector2(0, -adContainer.rect.height * 1.5f), ani.tooltipClose.duration).SetCurve(ani.tooltipClose, "move").OnComplete(() =>
      {
        Close(false);
      });
    }
    else
    {
      canvasGroup.alpha = 0;
      canvasGroup.interactable = false;
      canvasGroup.blocksRaycasts = false;
      adContainer.parent.gameObject.SetActive(false);
      canvasGroup.gameObject.SetActive(false);

      isOpen = false;
      if (onClosed != null)
        onClosed();
      onClosed = null;
    }
  }
}
