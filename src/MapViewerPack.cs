/*
 * Shows one map pack in a carousel slot: its name, its description, and a premium overlay when the
 * pack needs an unbought purchase. SetInfo fills the slot from pack data and clears tutorial mode.
 * SetTutorialInfo then overrides the name and description to present the tutorial entry.
 * MapPressed sends locked packs to the store and starts game setup for the rest.
 */
using TMPro;
using UnityEngine;

public class MapViewerPack : MapViewerBase
{
    TextMeshProUGUI txtDescription;
    GameObject premium;
    TextMeshProUGUI premiumText;
    GameObject tutorial;
    public bool IsLocked { get; private set; }
    public bool IsTutorial { get; private set; }

    protected override void Awake()
    {
        txtDescription = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/txtDescription");
        premium = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/premium").gameObject;
        premiumText = BaseCore.Get<TextMeshProUGUI>(premium, "fakeBtnPremium/button/Text");

        tutorial = BaseCore.Get<Transform>(gameObject, "MapContainer/flipContainer/tutorial").gameObject;
        base.Awake();
        Update();
    }
    public override void SetInfo(DataTypes.Packs map, bool current)
    {
        // The current flag is stored even for a null pack. With null, nothing else changes and the
        // previous text stays.
        IsCurrentMap = current;
        if (map == null) return;

        base.SetInfo(map, current);

        mapName = Data.copy[map.displayName].copy;
        txtDescription.text = Data.copy[map.description].copy;
        // A pack is locked only when it names an in-app purchase that has not been bought; an
        // empty iap string means the pack is free.
        IsLocked = !string.IsNullOrEmpty(map.iap) && !Data.iap[map.iap].IsPurchased;
        premium.gameObject.SetActive(IsLocked);
        if (IsLocked)
        {
            // The premium purchase gets the go-premium label, and any other purchase gets the buy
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
        // This clears tutorial mode, so SetTutorialInfo must be called after SetInfo for the
        // tutorial to show.
        tutorial.SetActive(false);
        IsTutorial = false;
    }
    public void SetTutorialInfo(string name, string description)
    {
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
            // Falls back to the premium purchase when no pack has been set.
            UIManager.current.AttemptToGoToStore(mapPack == null ? Data.iap.premium : Data.iap[mapPack.iap]);
        }
        else
        {
            UIManager.settingsMap.SetupGame();
        }
    }

    protected override void Update()
    {

    }

    public void UnloadAvatar()
    {
    }
}
