/*
 * Runs the store screen. Init builds the map viewer module, keeps the ad banner and removes the
 * restore purchases button. Enter sets the fakeTvOSAd SKU, then opens the viewer at index 0 or at
 * openStoreToThis's position in Data.iap. PurchaseIap starts a purchase. With the default
 * callback, a success sends recent purchases to the server and then refreshes the current store
 * map.
 */
using System;

using DG.Tweening;
using UnityEngine; using UnityEngine.UI;

public class StoreScreen : BaseScreen {

    public StoreScreen() : base(eState.store, true, false) {
    }

    [NonSerialized]private MapViewerStoreComponent mapViewer;
    private DIap lastAttemptedPurchase;
	public static bool AttemptedPurchase = false;

    public DIap openStoreToThis;

    public override void Init() {
        base.Init();
		mapViewer = CreateModule<MapViewerStoreComponent>("moduleMapViewer");
		adBanner = Get<Transform>("moduleMapViewer/adBanner").gameObject;

		Destroy(Get<Button>("moduleMapViewer/btnRestorePurchases").gameObject);
	}

	GameObject adBanner;

    public override void Enter() {

		// fakeTvOSAd gets a non-empty SKU only when tvOS is released, and PurchaseIap ignores that
		// entry either way.
		if (Settings.isTvosReleased == true)
			Data.iap.fakeTvOSAd.skuMobile = "fakeIAP";
		else
			Data.iap.fakeTvOSAd.skuMobile = string.Empty;

		base.Enter();
        UIManager.overlay.title.Open(Data.copy.ui_shop_title);

		Settings.storeItemsLastVisitedShop = Data.packs.Length;

		UIManagerCast.Goto(BaseScreenCast.eState.idle); 
        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);
		mapViewer.Reset(0);
		// Matching is by id, so another DIap instance with the same id still selects that index.
		// If nothing matches, the viewer stays at index 0.
		if (openStoreToThis != null)
		{
			for (int i = 0; i < Data.iap.Length; ++i)
			{
				if (Data.iap[i].id == openStoreToThis.id)
				{
					mapViewer.Reset(i);
					break;
				}
			}
		}
        // Cleared so that the next Enter opens at index 0 unless a caller sets it again.
        openStoreToThis = null;

        Data.tracking.t_Shop.LogScreen(Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));

        UIManager.overlay.tokens.SetVisible(true);
        UIManager.overlay.BtnBack.Select();
        mapViewer.go.GetComponentInChildren<HoverMapSelect>().Select();
    }

	public void ToggleAdBanner(bool enabled)
	{
		adBanner.gameObject.SetActive(enabled);
	}

    public void PurchaseIap(DIap iap, Action<DIap.PurchaseState> onPurchaseCallback = null) {
        if (iap == Data.iap.fakeTvOSAd)
            return;
        Debug.Log("[PurchaseIap] ID: " + iap.id + " | SKU: " + iap.sku);
        lastAttemptedPurchase = iap;
        // A caller-supplied callback replaces OnPurchaseMade, so the server sync and map refresh
        // do not run for that purchase.
        if(onPurchaseCallback != null)
            iap.AttemptPurchase(onPurchaseCallback);
        else
            iap.AttemptPurchase(OnPurchaseMade);
    }

    private void OnPurchaseMade(DIap.PurchaseState state) {
        if (state == DIap.PurchaseState.Success)
            DIap.SendRecentPurchasesToServer((item, error) => {
                var store = (mapViewer.GetCurrent() as MapViewerStore);
                store.RefreshMap();
                hoverManager.glow.Update(true);
            });
    }
}
