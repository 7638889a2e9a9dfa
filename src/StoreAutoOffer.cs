/*
 * Shows an auto offer in the store. Initialize must run before SetData, because it finds the
 * percentage and countdown labels and hooks the buy button. SetData fills in the percentage, and
 * Update then refreshes the countdown each frame from AutoOfferManager until the remaining time
 * drops below zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreAutoOffer : MonoBehaviour
{
    public Action OnTimeRanOut;

    private DAutoOffer _data;

    private TextMeshProUGUI _percentageLabel;
    private TextMeshProUGUI _timeRemainingLabel;

    private Button _buyButton;

    void Update()
    {
        if (AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0)
            UpdateTimeRemaining();
        else if (_data != null)
        {
            // Clearing the data makes the expiry event fire once per offer. Later frames with
            // negative time skip both branches until SetData is called again.
            _data = null;
            OnTimeRanOut?.Invoke();
        }
    }

    public void Initialize()
    {
        _percentageLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Percentage");

        _timeRemainingLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Time/Time Remaining");

        _buyButton = BaseCore.Get<Button>(gameObject, "Buy Button");
        _buyButton.onClick.AddListener(OnBuyClick);
    }

    public void SetData(DAutoOffer data)
    {
        _data = data;

        _percentageLabel.text = _data.GetPercentage().ToString();
    }

    private void UpdateTimeRemaining()
    {
        _timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();
    }

    private void OnBuyClick()
    {
        UIManager.store.PurchaseIap(_data.GetIAP());
    }
}
