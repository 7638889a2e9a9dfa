/*
 * Runs a modal popup for an auto offer with a countdown, a purchase button, a support mail link, a
 * remind option and a close button. Open fills the labels, fades the overlay to 0.8 alpha and
 * scales the container from zero to one after a 0.75 second delay, hiding the token and cast
 * overlays. Close kills running tweens and either animates out or finishes at once;
 * OnCloseComplete clears the open flag, calls OnClose, hides the popup and restores both overlays.
 * Every button logs a tracking event with the offer percentage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class HomeAutoOfferPopup : BaseModule
{
	/// <summary>
	/// Replaced on every Open, so a callback only applies to the opening it was passed to.
	/// </summary>
	public Action OnClose;

	private bool _isOpen;

	private DAutoOffer _data;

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

	public bool isOpen
	{
		get { return _isOpen; }
	}

	public override void Init()
	{
		base.Init();

		_overlay = Get<Image>( go, "Overlay" );
		_overlay.SetAlpha( 0 );

		_container          = Get<RectTransform>( go, "Container" );

		_titleLabel			= Get<TextMeshProUGUI>( _container, "Title" );
		_descriptionLabel	= Get<TextMeshProUGUI>( _container, "Description" );
		_percentageLabel	= Get<TextMeshProUGUI>( _container, "Percentage" );
		_timeRemainingLabel = Get<TextMeshProUGUI>( _container, "Time/Time Remaining" );

		_premiumButton = Get<Button>( _container, "Premium Button" );
		_premiumButton.onClick.AddListener( OnPremiumClick );

		_messageButton = Get<Button>( _container, "Message Button" );
		_messageButton.onClick.AddListener( OnMessageClick );

		_remindButton = Get<Button>( _container, "Remind Button" );
		_remindButton.onClick.AddListener( OnRemindClick );

		_closeButton = Get<Button>( _container, "Close Button" );
		_closeButton.onClick.AddListener( OnCloseClick );
	}

	public override void Update()
	{
		// While time remains the label refreshes; once the time goes negative the popup closes,
		// and clearing _data makes that happen only once.
		if( AutoOfferManager.GetCurrentOfferTimeRemainingInSeconds() >= 0 )
		{
			UpdateTimeRemaining();
		}
		else if( _data != null )
		{
			_data = null;
			Close( true );
		}
	}

	public void Open( DAutoOffer data, Action closeCallback = null )
	{
		_isOpen = true;

		_data = data;
		OnClose = closeCallback;

		// DOKill(false) stops tweens from an earlier open or close without completing them, so a
		// pending close cannot run OnCloseComplete and hide the reopened popup.
		_overlay   .DOKill( false );
		_container.DOKill( false );

		_titleLabel.text       = _data.GetTitle();
		_descriptionLabel.text = _data.GetDescription();
		_percentageLabel.text  = _data.GetPercentage().ToString();

		_overlay.SetAlpha( 0 );
		rectTransform.Show();

		_overlay.DOFade( 0.8f, 0.2f ).SetEase( Ease.OutQuad ).SetDelay( 0.75f );

		// The container starts at zero scale and grows with an overshoot ease after the delay.
		_container.SetScale( UnityEngine.Vector2.zero );
		_container.DOScale( 1.0f, 0.5f ).SetEase( Ease.OutBack ).SetDelay( 0.75f );

		UIManager.overlay.tokens.SetVisible( false );
		UIManager.overlay.cast.SetVisible( false );

		// Cleared on every show; only OnRemindClick sets it back to true.
		RiskUser.lastOfferRemind = false;

		Data.tracking.t_autoOffer.LogEvent( "Popup - Auto Offer", "Show", _data.GetPercentage() + "% Off" );
	}

	public void Close( bool animate )
	{
		_overlay   .DOKill( false );
		_container.DOKill( false );

		if( animate )
		{
			_overlay.DOFade( 0, 0.2f ).SetEase( Ease.OutQuad ).SetDelay( 0.2f );
			// OnCloseComplete runs when the 0.5 second scale tween ends; the overlay fade finishes
			// earlier, at 0.4 seconds.
			_container.DOScale( 0, 0.5f ).SetEase( Ease.InBack ).OnComplete( OnCloseComplete );
		}
		else
		{
			OnCloseComplete();
		}
	}

	private void UpdateTimeRemaining()
	{
		_timeRemainingLabel.text = AutoOfferManager.GetCurrentOfferFormattedTimeRemaining();
	}

#region Inputs
	private void OnPremiumClick()
	{
    		Data.tracking.t_autoOffer.LogEvent( "Popup - Auto Offer", "Buy", _data.GetPercentage() + "% Off",
    		Dimension.Set( DimensionIndexes.USERID, DTracking.UserID ),
    		Dimension.Set( DimensionIndexes.ISPREMIUM, DTracking.IsPremium ));

		PurchaseIap( _data.GetIAP() );
	}

	public void PurchaseIap(DIap iap, Action<DIap.PurchaseState> onPurchaseCallback = null)
	{
		// The fake tvOS ad IAP returns without buying; a caller's callback replaces
		// OnPurchaseMade.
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
			iap.AttemptPurchase(OnPurchaseMade);
		}
	}

    	private void OnPurchaseMade(DIap.PurchaseState state)
    	{
        	if(state == DIap.PurchaseState.Success)
        	{
    			// The popup closes inside the server callback whatever error it reports.
    			DIap.SendRecentPurchasesToServer((item, error) => {
    				_data = null;

    				Close( true );
    			});
        	}
    	}

	private void OnMessageClick()
	{
    		Data.tracking.t_autoOffer.LogEvent( "Popup - Auto Offer", "Contact", _data.GetPercentage() + "% Off",
    		Dimension.Set( DimensionIndexes.USERID, DTracking.UserID ),
    		Dimension.Set( DimensionIndexes.ISPREMIUM, DTracking.IsPremium ));

		UnityEngine.Application.OpenURL("mailto:support@studio.example?subject=Still not sold!");
	}

	private void OnRemindClick()
	{
		// Set before closing; Open resets it to false the next time the popup shows.
		RiskUser.lastOfferRemind = true;

		Data.tracking.t_autoOffer.LogEvent( "Popup - Auto Offer", "Remind", _data.GetPercentage() + "% Off",
    		Dimension.Set( DimensionIndexes.USERID, DTracking.UserID ),
    		Dimension.Set( DimensionIndexes.ISPREMIUM, DTracking.IsPremium ));

		Close( true );
	}

	private void OnCloseClick()
	{
    		Data.tracking.t_autoOffer.LogEvent( "Popup - Auto Offer", "Close", _data.GetPercentage() + "% Off",
    		Dimension.Set( DimensionIndexes.USERID, DTracking.UserID ),
    		Dimension.Set( DimensionIndexes.ISPREMIUM, DTracking.IsPremium ));

		Close( true );
	}
#endregion Inputs

	private void OnCloseComplete()
	{
		// The flag is cleared and OnClose runs before the popup hides and the overlays return.
		_isOpen = false;

		if( OnClose != null )
		{
			OnClose();
		}

		_overlay.SetAlpha( 0 );
		rectTransform.Hide();

		UIManager.overlay.tokens.SetVisible( true );
		UIManager.overlay.cast.SetVisible( true );
	}
}
