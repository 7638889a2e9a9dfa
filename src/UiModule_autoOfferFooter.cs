/*
 * Shows a footer banner for an auto offer with its discount percentage and a live countdown, and
 * lets the player buy premium from it. Init binds the labels and the buy button, and SetData
 * stores the offer and fills the percentage. A buy click reads _data, so it expects SetData to
 * have run first. A successful purchase reports to the server and then hides the footer from
 * inside that callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UiModule_autoOfferFooter : UiModule
{
    // Fields
    private DAutoOffer _data;

    // UI
    private TextMeshProUGUI _percentageLabel;
    private TextMeshProUGUI _timeRemainingLabel;
    private Button _buyButton;

    public override void Init()
    {
        base.Init();
        _percentageLabel = Get<TextMeshProUGUI>(go, "Percentage");
        _timeRemainingLabel = Get<TextMeshProUGUI>(go, "Time/Time Remaining");
        _buyButton = Get<Button>(go, "Buy Button");
        _buyButton.onClick.AddListener(OnBuyClick);
    }

    /// <summary>
    /// A negative remaining time means the offer has ended, and zero still counts as running.
    /// Premium players take the hide branch even with time left.
    /// </summary>
    public override void Update()
    {
        // If there is time remaining and the player is not premium...
        if (!RiskUser.IsPremium && AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0)
        {
            // Update time remaining
            UpdateTimeRemaining();
        }
        else if (_data != null)
        {
            // No more time, hide offer
            _data = null;
            // Because _data was cleared just above, later frames skip this branch, so Hide runs
            // once per offer and not every frame.
            rectTransform.Hide();
        }
    }

    public void SetData(DAutoOffer data)
    {
        _data = data;
        _percentageLabel.text = _data.GetPercentage().ToString();
    }

    private void UpdateTimeRemaining()
    {
        // time remaining
        _timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();
    }

    private void OnBuyClick()
    {
        Data.tracking.t_autoOffer.LogEvent(
            "Footer - Auto Offer",
            "Buy",
            _data.GetPercentage() + "% Off");

        UiManager.store.PurchaseIap(Data.iap.premium, OnPurchaseComplete);
    }

    private void OnPurchaseComplete(DIap.PurchaseState state)
    {
        if (state == DIap.PurchaseState.success)
        {
            // On success server can be notified
            DIap.SendRecentPurchasesToServer((DServerApi item, int error) =>
            {
                // No longer needs this data
                _data = null;

                // Hide module
                rectTransform.Hide();
            });
        }
    }
}
