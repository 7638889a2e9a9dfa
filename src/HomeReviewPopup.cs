/*
 * Runs a modal that asks the user to rate the app and hides the token and cast overlays while it
 * is shown. Open fades in a dim overlay and scales the container up after a short delay. The
 * review, later and close buttons all call Close, which ends in OnCloseComplete to hide the popup,
 * restore the overlays and run the callback.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HomeReviewPopup : BaseModule
{
  /// <summary>
  /// Each Open sets this and OnCloseComplete runs it, but nothing clears it afterwards.
  /// </summary>
  public Action OnClose;
  private bool _isOpen;

  private Image _overlay;

  private RectTransform _container;

  private TextMeshProUGUI _titleLabel;
  private TextMeshProUGUI _descriptionLabel;

  private Button _reviewButton;
  private Button _laterButton;
  private Button _closeButton;

  public bool isOpen
  {
    get
    {
      return _isOpen;
    }
  }

  public override void Init()
  {
    base.Init();
    _overlay = Get<Image>(go, "Overlay");
    _overlay.SetAlpha(0);

    _container = Get<RectTransform>(go, "Container");
    _titleLabel = Get<TextMeshProUGUI>(_container, "Title");
    _descriptionLabel = Get<TextMeshProUGUI>(_container, "Description");
    _reviewButton = Get<Button>(_container, "Review Button");
    _reviewButton.onClick.AddListener(OnReviewClick);
    _laterButton = Get<Button>(_container, "Later Button");
    _laterButton.onClick.AddListener(OnLaterClick);
    _closeButton = Get<Button>(_container, "Close Button");
    _closeButton.onClick.AddListener(OnCloseClick);
  }

  private void OnReviewClick()
  {
    Debug.Log("Review clicked");
    // The review is recorded before the user is sent to the App Store rating page, and the popup
    // then closes without animation.
    RiskUser.hasReviewed = true;
    IOSNativeUtility.RedirectToAppStoreRatingPage();
    Close(false);
  }

  private void OnLaterClick()
  {
    Close(true);
  }

  public void Open(Action closeCallback = null)
  {
    _isOpen = true;
    OnClose = closeCallback;

    // Killing running tweens stops a half-finished close from running OnCloseComplete later and
    // hiding the reopened popup.
    _overlay.DOKill();
    _container.DOKill();

    _overlay.SetAlpha(0);
    rectTransform.Show();

    // Both the fade to 80% and the scale-in wait 0.75 seconds, so the popup appears a moment after
    // Open is called.
    _overlay.DOFade(0.8f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.75f);

    _container.SetScale(Vector2.zero);
    _container.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.75f);

    UIManager.overlay.tokens.SetVisible(false);
    UIManager.overlay.cast.SetVisible(false);
  }

  public void Close(bool animate)
  {
    // This flag is set on every close path, the review button included.
    RiskUser.seenInitialReviewPopup = true;
    _overlay.DOKill();
    _container.DOKill();

    if (animate)
    {
      _overlay.DOFade(0f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.2f);
      // The overlay fade starts at 0.2 seconds and ends at 0.4, before the 0.5-second shrink calls
      // OnCloseComplete.
      _container.DOScale(0.0f, 0.5f).SetEase(Ease.InBack).OnComplete(OnCloseComplete);
    }
    else
    {
      OnCloseComplete();
    }
  }

  private void OnCloseClick()
  {
    Close(true);
  }

  private void OnCloseComplete()
  {
    _isOpen = false;
    // The callback runs before the popup is hidden and the overlays return.
    if (OnClose != null)
      OnClose();

    _overlay.SetAlpha(0);
    rectTransform.Hide();

    UIManager.overlay.tokens.SetVisible(true);
    UIManager.overlay.cast.SetVisible(true);
  }
}
