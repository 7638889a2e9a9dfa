/*
 * Shows a timed offer panel. Initialize finds the two labels and the buy button under this object,
 * and it must run before SetData, which writes the offer's percentage into its label. Update
 * refreshes the countdown every frame while the manager reports time left, and once the time goes
 * negative it clears the data and raises OnTimeRanOut.
 */
using TMPro;
using System;
using UnityEngine;
using UI;
using UnityEngine.UI;

public class AutoOfferStore : MonoBehaviour
{
    public Action OnTimeRanOut;
    private DAutoOffer _data;

    private TextMeshProUGUI _percentageLabel;
    private TextMeshProUGUI _timeRemainingLabel;

    private Button _buyButton;

    void Update()
    {
        //Timing downs every frame
        if(AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0)
        {
            UpdateTimeRemaining();
        }
        //Stop timing down and do not show if time remaining is less than 0
        else if(_data != null)
        {
            // Clearing _data stops this branch from matching again on later frames, so
            // OnTimeRanOut fires once for each SetData call.
            _data = null;
            if(OnTimeRanOut != null)
                OnTimeRanOut();
        }
    }

    public void Initialize() 
    {
        _percentageLabel = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Percentage");
        _timeRemainingLabel = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Time/Time Remaining");
        _buyButton = Ui_BaseCore.Get<Button>(gameObject, "Buy Button");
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

    private void OnBuyClick() {
        // The button always buys the premium item, whatever offer was passed to SetData.
        UiManager.store.PurchaseIap(Data.iap.premium);
    }
}
