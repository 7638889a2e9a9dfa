/*
 * A map card in the pack viewer that adds a description, a premium lock overlay for packs that
 * have not been bought, and a tutorial overlay. SetInfo recomputes the lock from the pack's in-app
 * purchase id. SetTutorialInfo turns the same card into the tutorial entry. MapPressed either
 * sends a locked pack to the store or asks the map settings screen to set up a game.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class MapPackViewerMap : MapViewerMapBase
{
	private TextMeshProUGUI txtDescription;

	private GameObject premium;

	private TextMeshProUGUI premiumText;

	private GameObject tutorial;

	public bool IsLocked { get; private set; }

	public bool IsTutorial { get; private set; }

	protected override void Awake()
	{
		txtDescription = Ui_BaseCore.Get<TextMeshProUGUI>(base.gameObject, "MapContainer/txtDescription");
		premium = Ui_BaseCore.Get<Transform>(base.gameObject, "MapContainer/flipContainer/premium").gameObject;
		premiumText = Ui_BaseCore.Get<TextMeshProUGUI>(premium, "fakeBtnPremium/button/Text");
		tutorial = Ui_BaseCore.Get<Transform>(base.gameObject, "MapContainer/flipContainer/tutorial").gameObject;
		// The child lookups happen before the base Awake. Update is overridden here as empty.
		base.Awake();
		Update();
	}

	public override void SetInfo(DataTypes.Packs map, bool current)
	{
		base.IsCurrentMap = current;
		if (map == null)
		{
			return;
		}
		// If the same pack is passed again and the card is not showing the tutorial, only the base
		// refresh runs, and the copy and lock state are left as they are.
		if (mapPack == map && !IsTutorial)
		{
			base.SetInfo(map, current);
			return;
		}
		base.SetInfo(map, current);
		mapName = Data.copy[map.displayName].copy;
		txtDescription.text = Data.copy[map.description].copy;
		// A pack is locked only when it has a non-empty iap id that has not been purchased. Packs
		// with no iap id are always open.
		IsLocked = !string.IsNullOrEmpty(map.iap) && !Data.iap[map.iap].IsPurchased;
		premium.gameObject.SetActive(IsLocked);
		if (IsLocked)
		{
			// The premium product shows the go-premium label. Any other product shows the buy
			// label.
			if (map.iap == Data.iap.premium.id)
			{
				premiumText.text = Data.copy.mapPack_btn_goPremium.copy;
			}
			else
			{
				premiumText.text = Data.copy.ui_shop_btnBuy.copy;
			}
		}
		tutorial.SetActive(false);
		IsTutorial = false;
	}

	public void SetTutorialInfo(string name, string description)
	{
		// The tutorial view leaves mapPack and IsLocked unchanged, and SetInfo clears it again.
		IsTutorial = true;
		mapName = name;
		txtDescription.text = description;
		tutorial.SetActive(true);
	}

	public override void MapPressed()
	{
		if (IsLocked)
		{
			Data.audio.sfx_UiMapLockedClick.Play();
			Data.tracking.t_BuyNowCTA.LogEvent("iAP", "CTA", "Buy Now: " + mapPack.iap);
			// When mapPack is null, the store opens on the premium product.
			UiManager.current.AttemptToGoToStore((mapPack == null) ? Data.iap.premium : Data.iap[mapPack.iap]);
		}
		else
		{
			UiManager.settingsMap.SetupGame();
		}
	}

	protected override void Update()
	{
	}

	public void UnloadAvatar()
	{
	}
}
