/*
 * Runs a modal popup for an auto offer. It fills the title, description and percentage from the
 * offer, animates in, counts down the time left, and offers buy, contact, remind and close
 * actions, each logged with the offer percentage. Open must run before any button handler, since
 * all of them read _data. Every way out goes through Close, which either tweens out or finishes at
 * once in OnCloseComplete. That step clears isOpen, fires the caller's OnClose, hides the module
 * and restores the tokens and cast overlays that Open hid.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_autoOfferPopup : UiModule
{
    // Fields
    private bool _isOpen;
    private DAutoOffer _data;
    /// <summary>
    /// Replaced on every Open, so a callback from an earlier opening is dropped. It runs in
    /// OnCloseComplete after _isOpen is cleared.
    /// </summary>
    public Action OnClose;

    // Properties
    public bool isOpen { get { return _isOpen; } }

    // UI
    private Image _overlay;
    private RectTransform _container;
    private TextMeshProUGUI _titleLabel;
    private TextMeshProUGUI _descriptionLabel;
    private TextMeshProUGUI _percentageLabel;
    private TextMeshProUGUI _timeRemainingLabel;
    private Button _premiumButton;
    private Button _messageButton;
    private Button _remindButton;
    private Button _closeButton;

    public override void Init()
    {
        base.Init();
        _overlay = Get<Image>(go, "Overlay");
        _overlay.SetAlpha(0);
        _container = Get<RectTransform>(go, "Container");

        // Details
        _titleLabel = Get<TextMeshProUGUI>(_container, "Title");
        _descriptionLabel = Get<TextMeshProUGUI>(_container, "Description");
        _percentageLabel = Get<TextMeshProUGUI>(_container, "Percentage");

        // Time
        _timeRemainingLabel = Get<TextMeshProUGUI>(_container, "Time/Time Remaining");

        // Buttons
        _premiumButton = Get<Button>(_container, "Premium Button");
        _premiumButton.onClick.AddListener(OnPremiumClick);
        _messageButton = Get<Button>(_container, "Message Button");
        _messageButton.onClick.AddListener(OnMessageClick);
        _remindButton = Get<Button>(_container, "Remind Button");
        _remindButton.onClick.AddListener(OnRemindClick);
        _closeButton = Get<Button>(_container, "Close Button");
        _closeButton.onClick.AddListener(OnCloseClick);
    }

    public override void Update()
    {
        // If there is time remaining
        if (AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0)
        {
            UpdateTimeRemaining();
        }
        else if (_data != null)
        {
            // Clearing _data before closing keeps this branch from starting a new close animation
            // on every later frame once time has run out.
            _data = null;

            // Close popup
            Close(true);
        }
    }

    public void Open(DAutoOffer data, Action closeCallback = null)
    {
        // Set fields
        _isOpen = true;
        _data = data;

        // Custom close callback
        OnClose = closeCallback;

        // Clean up animations
        _overlay.DOKill();
        _container.DOKill();

        // Update title
        _titleLabel.text = _data.GetTitle();
        _descriptionLabel.text = _data.GetDescription();
        _percentageLabel.text = _data.GetPercentage().ToString();

        // Initial visuals
        _overlay.SetAlpha(0);
        rectTransform.Show();

        // Play animations
        _overlay.DOFade(0.8f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.75f);
        _container.SetScale(Vector2.zero);
        _container.DOScale(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.75f);

        // Hide utility overlay UI
        UiManager.overlay.tokens.SetVisible(false);
        UiManager.overlay.cast.SetVisible(false);

        // Reset in case opened
        RiskUser.lastOfferRemind = false;

        // Track open
        Data.tracking.t_autoOffer.LogEvent(
            "Popup - Auto Offer",
            "Show",
            _data.GetPercentage() + "% Off");
    }

    /// <summary>
    /// Kills both tweens before anything else, so a second Close arriving mid-animation restarts
    /// the exit instead of stacking another OnComplete.
    /// </summary>
    public void Close(bool animate)
    {
        // Clean up animations
        _overlay.DOKill();
        _container.DOKill();

        // Animate if requested
        if (animate)
        {
            _overlay.DOFade(0f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.2f);
            // Only the scale tween calls OnCloseComplete, after 0.5 seconds. The overlay fade ends
            // at 0.4 seconds (0.2 delay plus 0.2 duration), so it is done by then.
            _container.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(OnCloseComplete);
        }
        else
        {
            OnCloseComplete();
        }
    }

    private void UpdateTimeRemaining()
    {
        // Set time remaining label
        _timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();
    }

    private void OnPremiumClick()
    {
        Data.tracking.t_autoOffer.LogEvent(
            "Popup - Auto Offer",
            "Buy",
            _data.GetPercentage() + "% Off", new[]
            {
                Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium)
            });

        UiManager.store.PurchaseIap(Data.iap.premium, OnPurchaseComplete);
    }

    private void OnPurchaseComplete(DIap.PurchaseState state)
    {
        if (state == DIap.PurchaseState.success)
        {
            // On success server should be notified
            DIap.SendRecentPurchasesToServer((DServerApi item, int error) =>
            {
                // No longer needs this data
                _data = null;
                // Runs inside the server callback whatever the error value, so the popup closes
                // once the report attempt ends, even on failure.
                Close(true);
            });
        }
    }

    private void OnMessageClick()
    {
        Data.tracking.t_autoOffer.LogEvent(
            "Popup - Auto Offer",
            "Contact",
            _data.GetPercentage() + "% Off", new[]
            {
                Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium)
            });

        // Go to email
        Application.OpenURL("mailto:support@studio.example?subject=Still not sold!");
    }

    private void OnRemindClick()
    {
        // Sets the flag that Open resets to false, so it records a remind request only until the
        // next opening.
        RiskUser.lastOfferRemind = true;

        Data.tracking.t_autoOffer.LogEvent(
            "Popup - Auto Offer",
            "Remind",
            _data.GetPercentage() + "% Off", new[]
            {
                Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium)
            });

        // Close with animation
        Close(true);
    }

    private void OnCloseClick()
    {
        Data.tracking.t_autoOffer.LogEvent(
            "Popup - Auto Offer",
            "Close",
            _data.GetPercentage() + "% Off", new[]
            {
                Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium)
            });

        // Close with animation
        Close(true);
    }

    private void OnCloseComplete()
    {
        _isOpen = false;

        // The callback runs before the module is hidden, so it sees the popup already marked
        // closed but still shown.
        if (OnClose != null)
        {
            OnClose();
        }

        _overlay.SetAlpha(0);
        rectTransform.Hide();

        UiManager.overlay.tokens.SetVisible(true);
        UiManager.overlay.cast.SetVisible(true);
    }
}
