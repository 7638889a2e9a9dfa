/*
 * Shows a footer with an auto offer's discount percentage and countdown. Update reads the
 * remaining time from AutoOfferManager each frame and hides the footer once it runs out. A buy
 * click logs the offer and starts its purchase, and after a successful purchase the footer hides
 * once recent purchases are sent to the server.
 */
using UnityEngine.UI;
using TMPro;

public class HomeAutoOfferFooter : BaseModule
{
	private DAutoOffer _data;

	private TextMeshProUGUI _percentageLabel;
	private TextMeshProUGUI _timeRemainingLabel;
	private Button _buyButton;

	public override void Init()
	{
		base.Init();

		_percentageLabel	= Get<TextMeshProUGUI>( go, "Percentage" );
		_timeRemainingLabel = Get<TextMeshProUGUI>( go, "Time/Time Remaining" );

		_buyButton = Get<Button>( go, "Buy Button" );
		_buyButton.onClick.AddListener( OnBuyClick );
	}

	public override void Update()
	{
		// At exactly zero seconds UpdateTimeRemaining hides the footer; a negative value hides it
		// only while data is still held, so that branch runs once.
		if( AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0 )
		{
			UpdateTimeRemaining();
		}
		else if( _data != null )
		{
			_data = null;
			rectTransform.Hide();
		}
	}

	/// <summary>
	/// Must be called before a buy click, since OnBuyClick reads the percentage and IAP from this
	/// data.
	/// </summary>
	public void SetData( DAutoOffer data )
	{
		_data = data;

		_percentageLabel.text = _data.GetPercentage().ToString();
	}

	private void UpdateTimeRemaining()
	{
		if( AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() <= 0 )
		{
			_timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();

			_data = null;

			rectTransform.Hide();
		}
		else
		{
			_timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();
		}
	}

#region Inputs
	private void OnBuyClick()
	{
		Data.tracking.t_autoOffer.LogEvent( "Footer - Auto Offer", "Buy", _data.GetPercentage() + "% Off" );

		PurchaseIap( _data.GetIAP() );
	}

	/// <summary>
	/// The fake tvOS ad IAP returns without buying; a caller's callback replaces
	/// OnPurchaseComplete.
	/// </summary>
	public void PurchaseIap(DIap iap, System.Action<DIap.PurchaseState> onPurchaseCallback = null)
	{
		if (iap == Data.iap.fakeTvOSAd)
		{
			return;
		}

		UnityEngine.Debug.Log("[PurchaseIap] ID: " + iap.id + " | SKU: " + iap.sku);

		if (onPurchaseCallback != null)
		{
			iap.AttemptPurchase(onPurchaseCallback);
		}
		else
		{
			iap.AttemptPurchase(OnPurchaseComplete);
		}
	}

  private void OnPurchaseComplete(DIap.PurchaseState state)
  {
    if(state == DIap.PurchaseState.Success)
    {
      // The footer hides inside the server callback whatever error it reports.
      DIap.SendRecentPurchasesToServer((item, error) => {
        _data = null;

        rectTransform.Hide();
      });
    }
  }
#endregion Inputs
}
