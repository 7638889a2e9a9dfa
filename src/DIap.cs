using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class DIap
{
	#region Master DB
	public string id;
	public string serverID;
	public string reference;
	public string skuMobile;
	public string skuTVOS;
	[VisibleIf("fieldIsUsed")]
	public bool displayOnStore;
	[SNVisible]
	public string title;
	[SNMultiLine(6)]
	public string subtitle;
	[SNMultiLine(6)]
	public string description;
	public string pack;
	public bool showClouds;
	public string textureOverride;
	public bool hasOffers;
	#endregion

	private bool isPurchased;

	public string sku {
		get {
			string _sku = string.Empty;
	#if UNITY_IOS
			_sku = skuMobile;
	#elif UNITY_TVOS
            _sku = skuTVOS;
    #else
            _sku = skuMobile;
	#endif
			return _sku;
		}
	}

	public string defaultPrice {
		get { return Settings.Get<string>("price_" + id, string.Empty); }
		set { Settings.Set<string>("price_" + id, value); }
	}

	public bool IsPurchased {
		get { return isPurchased; }
	}

	private bool GetIsPurchased()
	{
		isPurchased = ObscuredPrefs.GetInt(id, 0) == 1;
		return isPurchased;
	}

	public void SetIsPurchased(bool purchased, string reciept)
	{
#if !UNITY_TVOS
		if (!string.IsNullOrEmpty(reciept)
			&& reciept != "FromServer"
			&& purchased && !isPurchased && (Application.isEditor || isInited)) {
			if (recentPurchases == null)
				recentPurchases = new Dictionary<string, string>();

			if (recentPurchases.ContainsKey(serverID))
				recentPurchases[serverID] = reciept;
			else
				recentPurchases.Add(serverID, reciept);
			CalculatePurchasesCount();
		}
#endif
		isPurchased = purchased;
		ObscuredPrefs.SetInt(id, isPurchased ? 1 : 0);
		if (isPurchased && !string.IsNullOrEmpty(reference)) {
			ObscuredPrefs.SetInt(reference, 1);
			Data.iap[reference].GetIsPurchased();
		}
	}

	public void Init()
	{
		GetIsPurchased();
	}

	#region Plugin
	public string GetPrice()
	{
		if (isInited) {
			GoogleProductTemplate product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(sku);
			if (product != null)
				return product.LocalizedPrice;
		}
		return defaultPrice;
	}

	public string GetRawPrice()
	{
		if (isInited) {
			GoogleProductTemplate product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(sku);
			if (product != null)
				return System.Text.RegularExpressions.Regex.Replace(product.Price.ToString(), "[^0-9]", string.Empty);
		}

		return "0";
	}

    public double GetRawPriceD()
    {
        if (isInited)
        {
            GoogleProductTemplate product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(sku);
            if (product != null)
                return product.Price;
        }

        return 0;
    }

	public string GetCurrencyCode()
	{
		if (isInited) {
			GoogleProductTemplate product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(sku);
			if (product != null)
				return product.PriceCurrencyCode;
		}

		return "UNKNOWN";
	}

    public void AttemptPurchase(Action<PurchaseState> purchasedCallback = null)
    {
		if (IsPurchased) {
			if (purchasedCallback != null)
				purchasedCallback(PurchaseState.Success);
		}
		else if (Application.internetReachability == NetworkReachability.NotReachable) {
			UIManager.current.CreateStoreUnavailablePopup();
		}
		else {
			Purchase(this, purchasedCallback);
		}
	}
	#endregion

	public bool IsValidOnThisPlatform()
    {
		if (this == Data.iap.fakeTvOSAd) // Not real product
			return false;
		return !string.IsNullOrEmpty(skuMobile);
	}

    public static DIap GetIAPFromSku(string sku)
    {
		for (int i = 0; i < Data.iap.Length; i++) {
			if (Data.iap[i].sku == sku) // Compare sku, this will prefer the mobile ver.
				return Data.iap[i];
		}
		return null;
	}

    public static DIap GetIAPFromID(string id)
    {
        for (int i = 0; i < Data.iap.Length; i++)
        {
            if (Data.iap[i].id == id)
                return Data.iap[i];
        }

        return null;
    }

    public static bool IsPackPurchased(DPack.ePack pack)
    {
        if (pack == DPack.ePack.classic)
            return true;

		for (int i = 0; i < Data.packs.Length; i++) {
			if (Data.packs[i].pack == pack)
				return Data.iap[Data.packs[i].iap].IsPurchased;
		}
		return false;
	}

	private static string pendingPurchase = string.Empty;

#region Editor Stuff
#if UNITY_EDITOR
	public bool fieldIsUsed {
		get {
            if (hasOffers)
                return false;

			bool reference = false;
			bool purchased = false;
			for (int i = 0; i < Data.iap.Length; i++) {
				if (Data.iap[i].reference == id)
					reference = true;
				if (Data.spawnIn.iAP == this)
					purchased = true;
			}
			return Data.store.preFabItems.Length == 0
				|| Data.store.preFabItems.GetIsIn(this)
				|| reference
				|| purchased;
		}
	}

	public string UsedBy()
    {
        if (hasOffers)
        {
            return "Is Offer-Based";
        }

        string output = string.Empty;
		for (int i = 0; i < Data.iap.Length; i++) {
			if (Data.iap[i].reference == id
				&& Data.iap[i].hasValueToShowInMainEditor) {
				if (string.IsNullOrEmpty(Data.iap[i].modifiedTitle))
					output += "\n" + Data.iap[i].id;
				else
					output += "\n" + Data.iap[i].modifiedTitle;
			}
		}
		for (int i = 0; i < Data.spawnIn.max; i++) {
			if (Data.spawnIn.iAP == this)
				output += "\nVIP " + i;
		}
		return output;
	}
#endif
#endregion
	#region Plugin Methods, Callbacks and Helpers

    public static bool isInited
    {
        get
        {
            if (!IsStoreCached)
            {
                return false;
            }

            return AndroidInAppPurchaseManager.Client.IsInventoryLoaded;
        }
    }

    public static bool IsStoreCached {
		get { return !string.IsNullOrEmpty(Data.iap.premium.defaultPrice); }
	}

	public static void InitIapLocal()
    {
        for (int i = 0; i < Data.iap.Length; i++) {
			Data.iap[i].Init();
		}
	}

    public static void CalculatePurchasesCount()
    {
        int p = 0;
        for (int i = 0; i < Data.iap.Length; i++)
        {
            if (Data.iap[i].isPurchased)
                p++;
        }
        Data.achievements.a_purchaseThemePack.SetAchievementValue(p, false, true);
    }

    private static Action<bool> OnPluginsInitedCallback;

	public static void InitPlugins(Action<bool> pluginsInitedCallback)
    {
        if (isInited && IsStoreCached)
        {
            if (pluginsInitedCallback != null)
                pluginsInitedCallback(true);
            return;
        }

        OnPluginsInitedCallback = pluginsInitedCallback;

        // Lets add products
        var count = AndroidInAppPurchaseManager.Client.Inventory.Products.Count;

        if (count == 0)
        {
            int j = 0;
            for (int i = 0; i < Data.iap.Length; i++)
            {
                if (Data.iap[i].IsValidOnThisPlatform() && Data.iap[i] != Data.iap.fakeTvOSAd)
                {
                    j++;
                    AndroidInAppPurchaseManager.Client.AddProduct(Data.iap[i].sku);
                }
            }

            Debug.Log(j + " products added. Initialising Store");
        }

        if (Data.iap.Length != Settings.storeItemsLastVisitedShop) {
            for (int i = 0; i < Data.iap.Length; i++) {
                Data.iap[i].defaultPrice = string.Empty;
            }
        }

        if (AndroidInAppPurchaseManager.Client.IsConnectingToServiceInProcess)
        {
            Debug.Log("Cannot init store. Currently connecting");

            if (OnPluginsInitedCallback != null)
                OnPluginsInitedCallback(false);
            OnPluginsInitedCallback = null;
            return;
        }

        // Subscribe to the store actions
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnStoreInited;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnStoreInited;
        AndroidInAppPurchaseManager.ActionProductPurchased -= OnPurchaseComplete;
        AndroidInAppPurchaseManager.ActionProductPurchased += OnPurchaseComplete;

        AndroidInAppPurchaseManager.Client.LoadStore("YOUR_GOOGLE_PLAY_LICENSE_KEY");
    }

	public static void SendRecentPurchasesToServer(DServerApi.delegateLoaded completedCallback)
	{
		if (recentPurchases == null || recentPurchases.Count == 0) {
			if (completedCallback != null)
				completedCallback(null, -1);
			return;
		}

		RiskUser.SendRecentPurchasesToServer(completedCallback, recentPurchases);

        ClearRecentPurchases();
    }

	public static void SetPurchasesFromServer(DServerApi item)
    {
        // Set from server
		for (int i = 0; i < Data.iap.Length; i++) {
			Data.iap[i].SetIsPurchased(false, string.Empty);
		}
		if (item.ContainsKey("purchases")) {
            List<object> purchases = item.GetList("purchases");
            for (int i = 0; i < purchases.Count; i++) {
                string skuID = purchases[i] as string;
				if (!Data.iap[skuID].IsPurchased) {
					Data.iap[skuID].SetIsPurchased(true, "FromServer");
				}
			}
		}

        ClearRecentPurchases();

        if (isInited) {
            SyncPurchasesWithStore();
        } else {
            InitPlugins(OnInitPluginComplete);
        }
    }

    private static void SyncPurchasesWithStore()
    {
        if (AndroidInAppPurchaseManager.Client.Inventory.Products.Count == 0)
        {
            int j = 0;
            for (int i = 0; i < Data.iap.Length; i++)
            {
                if (Data.iap[i].IsValidOnThisPlatform() && Data.iap[i] != Data.iap.fakeTvOSAd)
                {
                    j++;
                    AndroidInAppPurchaseManager.Client.AddProduct(Data.iap[i].sku);
                }
            }

            Debug.Log(j + " products added. Initialising Store");
        }
    }

	private static void OnInitPluginComplete(bool success)
	{
        if (success) {
            SyncPurchasesWithStore();
        } else {
			Main.CoroutineStart(WaitForInitPlugin());
        }
    }

    static System.Collections.IEnumerator WaitForInitPlugin()
    {
        int count = 0;
        while (!isInited && count < 10)
        {
            yield return new WaitForSeconds(0.25f);
            count++;
        }
        if ( isInited )
            SyncPurchasesWithStore(); 
    }

    public static void ClearRecentPurchases()
    {
        if (recentPurchases != null)
            recentPurchases.Clear();
    }

	private static Action<PurchaseState> OnPurchasedCallback;
    private static Dictionary<string, string> recentPurchases = null;

	private static void Purchase(DIap iap, Action<PurchaseState> purchasedCallback = null)
	{
		if (pendingPurchase != string.Empty) {
			Debug.Log("Purchase pending: " + pendingPurchase + ". Finish current purchase first.");
			if (purchasedCallback != null)
				purchasedCallback(PurchaseState.Fail);
			return;
		}

		Debug.Log("Attempting to make purchase: " + iap.id);
		Data.tracking.t_IAP_purchase_begin.LogEvent(label: iap.sku);

		pendingPurchase = iap.id;
		OnPurchasedCallback = purchasedCallback;

		AndroidInAppPurchaseManager.Client.Purchase(iap.sku);
	}

	private static void OnStoreInited(BillingResult result)
	{
        if (result.isSuccess)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnProductDetailsRetrieved;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }
        else
        {
            Debug.LogError("Android IAP failed to initialise");
			Debug.LogError("On purchase callback null? " + (OnPurchasedCallback == null));

            if (OnPluginsInitedCallback != null)
                OnPluginsInitedCallback(false);
            OnPluginsInitedCallback = null;
        }
	}

    private static void OnProductDetailsRetrieved(BillingResult result)
    {
        if (result.isSuccess)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnProductDetailsRetrieved;

            for(int i = 0; i < Data.iap.Length; i++)
            {
                GoogleProductTemplate det = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(Data.iap[i].sku);
                if (det != null)
                {
                    Data.iap[i].defaultPrice = det.LocalizedPrice;
                }

                GooglePurchaseTemplate purchase = AndroidInAppPurchaseManager.Client.Inventory.GetPurchaseDetails(Data.iap[i].sku);
                if (purchase == null)
                {
                    Data.iap[i].SetIsPurchased(false, string.Empty);
                }
                else
                {
                    //The purchase id is different for new and old purchases, using the first available version
                    string recID = string.Empty;
                    if (string.IsNullOrEmpty(purchase.OrderId))
                    {
                        recID = "promo_" + Data.iap[i].sku + "_" + RiskUser.UserID;
                    }
                    else
                    {
                        recID = purchase.OrderId;
                    }

                    Data.iap[i].SetIsPurchased(purchase.State == GooglePurchaseState.PURCHASED, recID);
                }
            }

            SendRecentPurchasesToServer(OnPurchasesSentToServer);
        }
        else
        {
            Debug.LogError("Android IAP failed to initialise: " + result.message);

            if (OnPluginsInitedCallback != null)
                OnPluginsInitedCallback(false);
            OnPluginsInitedCallback = null;
        }
    }

    private static void OnPurchasesSentToServer(DServerApi item, int error)
    {
        Debug.Log("Store loaded successfully");
        if (OnPluginsInitedCallback != null)
            OnPluginsInitedCallback(true);
        OnPluginsInitedCallback = null;
    }

    private static void OnPurchaseComplete(BillingResult result)
	{
		pendingPurchase = string.Empty;
        if (result.isSuccess || result.response == 7) // 7 is a duplicate purchase!
        {
            Debug.LogError("Purchase successful");

            // activate inventory item here    
            DIap iap = GetIAPFromSku(result.purchase.SKU);
			if (iap != null)
				iap.SetIsPurchased(true, result.purchase.OrderId);

			TrackPurchase(result.purchase.OrderId, iap, result.isSuccess, result.response);
			Data.audio.sfx_UiPurchaseSuccessful.Play();
        }
        else
        {
            Debug.LogError("Purchase failed: " + result.message);
			DIap iap = GetIAPFromSku(result.purchase.SKU);
			TrackPurchase(string.Empty, iap, false, result.response);
		}

		if (OnPurchasedCallback != null)
			OnPurchasedCallback(result.isSuccess ? PurchaseState.Success : PurchaseState.Fail);
        OnPurchasedCallback = null;
	}

	private static void TrackPurchase(string recipt, DIap item, bool success, int response)
	{
		if (success) {
			string store = "Editor";
			if (Application.platform == RuntimePlatform.Android)
				store = "Google Play Store";
			else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS)
				store = "AppStore";

			Data.tracking.t_IAP_purchase.TrackPurchase(item.title.Replace("_title", string.Empty), item.sku, recipt, store, item.GetRawPriceD(),  item.GetCurrencyCode());

            Dictionary<string, object> fbParm = new Dictionary<string, object>();
            fbParm.Add("purchase_id", item.sku);

			Facebook.Unity.FB.LogPurchase((float)item.GetRawPriceD(), item.GetCurrencyCode(), fbParm);
		}
		Data.tracking.t_IAP_purchase_end.LogEvent(label: item.sku + ": " + success.ToString() + "[" + response.ToString() + "]");
	}

	public enum PurchaseState
	{
		Success,
		Fail,
		Deffered,
	}
#endregion
}
