/*
 * Store screen that hosts a map-viewer module and sends purchases on to the items. Init creates
 * the module, keeps a reference to its ad banner and destroys the restore-purchases button. Enter
 * sets the fakeTvOSAd SKU from a setting, opens the title, logs tracking and moves the viewer to
 * the item named by openStoreToThis, which is used only once. PurchaseIap records the item and
 * starts the purchase, using OnPurchaseMade unless the caller gives its own callback.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Extentions = TweenerExtentions;
using DG.Tweening;
using UI;
using TouchScript.Gestures;

[RequireComponent(typeof(UIScreen))]
public class Ui_store : Ui
{
	public static bool AttemptedPurchase = false;
	UiModule_mapViewerStore mapViewer;
	DIap lastAttemptedPurchase;

	[HideInInspector]
	public DIap openStoreToThis;

	GameObject adBanner;

	public Ui_store() : base( eState.store, true, false )
	{
	}

	public override void Init()
	{
		base.Init();
		mapViewer = CreateModule<UiModule_mapViewerStore>("moduleMapViewer");

		adBanner = Get<Transform>("moduleMapViewer/adBanner").gameObject;

		Destroy(Get<Button>("moduleMapViewer/btnRestorePurchases").gameObject);
	}

	public override void Enter()
	{
		// fakeTvOSAd gets a non-empty mobile SKU only when the setting is on, and an empty one
		// otherwise.
		if (Settings.isTvosReleased) {
			Data.iap.fakeTvOSAd.skuMobile = "fakeIAP";
		} else {
			Data.iap.fakeTvOSAd.skuMobile = string.Empty;
		}
		
		base.Enter();

		UiManager.overlay.title.Open(Data.copy.ui_shop_title);
		Settings.storeItemsLastVisitedShop = Data.packs.Length;

		UiChromecast.Goto(UiC.eState.idle);

		SetBackButtonVisibility(true);
		SetNextButtonVisibility(false);

		// Index 0 is the default position, used whenever openStoreToThis is null or matches no
		// item's id.
		mapViewer.Reset(0);

		//if opened to this store from map select map lock, open at that set.
		if(openStoreToThis != null)
		{
			for(int i = 0; i < Data.iap.Length; i++)
			{
				// Items are matched by id rather than by reference, and the first match wins.
				if(Data.iap[i].id == openStoreToThis.id)
				{
					mapViewer.Reset(i);
					break;
				}
			}
		}

		//clear open to this param
		openStoreToThis = null;

		Data.tracking.t_Shop.LogScreen(
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		);

		UiManager.overlay.tokens.SetVisible(true);
		UiManager.overlay.BtnBack.Select();

		mapViewer.go.GetComponentInChildren<HoverMapSelect>().Select();
	}

    public void ToggleAdBanner(bool enabled)
    {
        adBanner.gameObject.SetActive(enabled);
    }

	public void PurchaseIap(DIap iap, System.Action<DIap.PurchaseState> onPurchaseCallback = null)
	{
		// fakeTvOSAd can never be bought, and this return also leaves lastAttemptedPurchase
		// unchanged.
		if(iap == Data.iap.fakeTvOSAd) return;

		Debug.Log(string.Format("[PurchaseIap] ID: {0} | SKU: {1}", iap.id, iap.sku));

		lastAttemptedPurchase = iap;
		if(onPurchaseCallback != null)
			iap.AttemptPurchase(onPurchaseCallback);
		else
			iap.AttemptPurchase(OnPurchaseMade);
	}

	void OnPurchaseMade(DIap.PurchaseState state)
	{
		// Only a completed purchase is sent to the server, and the callback refreshes the current
		// map and the glow whatever error it receives.
		if(state == DIap.PurchaseState.complete)
			DIap.SendRecentPurchasesToServer(
				(item, error) =>
				{
					//reload map viewer to get new state
					((MapViewerStore)mapViewer.GetCurrent()).RefreshMap();
					hoverManager.glow.Update(true);
				}
			);
	}
}
