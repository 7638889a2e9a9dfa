// Stand-in for the native plug-in's Google Play billing (AndroidInAppPurchaseManager with
// BillingResult, AndroidInventory, GoogleProductTemplate, GooglePurchaseTemplate, GooglePurchaseState).
// LoadStore connects on the next frame; no licence key is made or checked; on a device without
// the billing service (the setting GAME_BILLING_UNAVAILABLE is set) it fails. RetrieveProducDetails
// gives every product added with AddProduct a plain price (0.99 USD). Purchase answers unpaid: a
// failed result, as when the user cancels. Only a test's own call to SetPaidForTest(true) makes
// purchases succeed; no setting reaches it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one connection flag, which the deferred LoadStore callback sets; RetrieveProducDetails and
/// Purchase read that flag only when their own next-frame callbacks run, so a callback that runs
/// before setup has answered sees billing as unavailable. Each call itself only logs (LoadStore
/// also raises IsConnectingToServiceInProcess) and then reports later through a static event.
/// AddProduct skips a SKU already listed. A paid purchase replaces any earlier purchase of the same
/// SKU, so GetPurchaseDetails gives the latest one.
/// </summary>
public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;

	private const int RESULT_OK = 0;
	private const int RESULT_USER_CANCELED = 1;
	private const int RESULT_BILLING_UNAVAILABLE = 3;

	private static bool paidForTest;

	private readonly AndroidInventory _inventory = new AndroidInventory();
	private bool _IsConnectingToServiceInProcess;
	private bool _IsConnected;
	private bool _IsInventoryLoaded;

	/// <summary>
	/// For tests only: while true, purchases succeed.
	/// </summary>
	public static void SetPaidForTest(bool paid)
	{
		paidForTest = paid;
	}

	public static AndroidInAppPurchaseManager Client
	{
		get { return Instance; }
	}

	public AndroidInventory Inventory
	{
		get { return _inventory; }
	}

	public bool IsConnectingToServiceInProcess
	{
		get { return _IsConnectingToServiceInProcess; }
	}

	public bool IsInventoryLoaded
	{
		get { return _IsInventoryLoaded; }
	}

	public void AddProduct(string SKU)
	{
		if (_inventory.GetProductDetails(SKU) == null)
		{
			_inventory.Products.Add(new GoogleProductTemplate(SKU));
		}
	}

	public void LoadStore(string base64EncodedPublicKey)
	{
		_IsConnectingToServiceInProcess = true;
		Debug.Log("Billing: connecting to the store");
		StandInPlugin.NextFrame(this, delegate
		{
			_IsConnectingToServiceInProcess = false;
			_IsConnected = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_BILLING_UNAVAILABLE"));
			BillingResult result = _IsConnected ? new BillingResult(RESULT_OK, "Setup successful", null)
				: new BillingResult(RESULT_BILLING_UNAVAILABLE, "Billing service unavailable", null);
			Debug.Log("Billing: " + result.message);
			if (ActionBillingSetupFinished != null)
			{
				ActionBillingSetupFinished(result);
			}
		});
	}

	public void RetrieveProducDetails()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			BillingResult result;
			if (!_IsConnected)
			{
				result = new BillingResult(RESULT_BILLING_UNAVAILABLE, "Billing service unavailable", null);
			}
			else
			{
				foreach (GoogleProductTemplate product in _inventory.Products)
				{
					product.SetPrice(0.99, "USD", "$0.99");
				}
				_IsInventoryLoaded = true;
				result = new BillingResult(RESULT_OK, "Inventory loaded", null);
			}
			Debug.Log("Billing: product details: " + result.message + " (" + _inventory.Products.Count + " products)");
			if (ActionRetrieveProducsFinished != null)
			{
				ActionRetrieveProducsFinished(result);
			}
		});
	}

	public void Purchase(string SKU)
	{
		Debug.Log("Billing: purchase " + SKU);
		StandInPlugin.NextFrame(this, delegate
		{
			BillingResult result;
			if (!_IsConnected)
			{
				result = new BillingResult(RESULT_BILLING_UNAVAILABLE, "Billing service unavailable",
					new GooglePurchaseTemplate(SKU, string.Empty, GooglePurchaseState.CANCELED));
			}
			else if (!paidForTest)
			{
				result = new BillingResult(RESULT_USER_CANCELED, "User canceled",
					new GooglePurchaseTemplate(SKU, string.Empty, GooglePurchaseState.CANCELED));
			}
			else
			{
				GooglePurchaseTemplate purchase = new GooglePurchaseTemplate(SKU,
					"GPA." + Guid.NewGuid().ToString("N").Substring(0, 16), GooglePurchaseState.PURCHASED);
				_inventory.AddPurchase(purchase);
				result = new BillingResult(RESULT_OK, "Purchase successful", purchase);
			}
			Debug.Log("Billing: purchase " + SKU + ": " + result.message);
			if (ActionProductPurchased != null)
			{
				ActionProductPurchased(result);
			}
		});
	}
}

public class BillingResult
{
	public int response { get; private set; }
	public string message { get; private set; }
	public GooglePurchaseTemplate purchase { get; private set; }

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public bool isSuccess
	{
		get { return response == 0; }
	}
}

public class AndroidInventory
{
	private readonly List<GoogleProductTemplate> _products = new List<GoogleProductTemplate>();
	private readonly List<GooglePurchaseTemplate> _purchases = new List<GooglePurchaseTemplate>();

	public List<GoogleProductTemplate> Products
	{
		get { return _products; }
	}

	public GoogleProductTemplate GetProductDetails(string SKU)
	{
		foreach (GoogleProductTemplate product in _products)
		{
			if (product.SKU == SKU)
			{
				return product;
			}
		}
		return null;
	}

	public GooglePurchaseTemplate GetPurchaseDetails(string SKU)
	{
		foreach (GooglePurchaseTemplate purchase in _purchases)
		{
			if (purchase.SKU == SKU)
			{
				return purchase;
			}
		}
		return null;
	}

	internal void AddPurchase(GooglePurchaseTemplate purchase)
	{
		_purchases.RemoveAll(p => p.SKU == purchase.SKU);
		_purchases.Add(purchase);
	}
}

public class GoogleProductTemplate
{
	public string SKU;

	public double Price { get; private set; }
	public string PriceCurrencyCode { get; private set; }
	public string LocalizedPrice { get; private set; }

	internal GoogleProductTemplate(string sku)
	{
		SKU = sku;
		PriceCurrencyCode = string.Empty;
		LocalizedPrice = string.Empty;
	}

	internal void SetPrice(double price, string currencyCode, string localizedPrice)
	{
		Price = price;
		PriceCurrencyCode = currencyCode;
		LocalizedPrice = localizedPrice;
	}
}

public enum GooglePurchaseState
{
	PURCHASED = 0,
	CANCELED = 1
}

public class GooglePurchaseTemplate
{
	public string SKU;

	public string OrderId { get; private set; }
	public GooglePurchaseState State { get; private set; }

	internal GooglePurchaseTemplate(string sku, string orderId, GooglePurchaseState state)
	{
		SKU = sku;
		OrderId = orderId;
		State = state;
	}
}
