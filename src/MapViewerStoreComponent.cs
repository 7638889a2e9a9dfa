/*
 * Store version of the map viewer that pages through in-app purchase entries. Enter counts the
 * entries that are valid on this platform and shown on the store, excluding fakeTvOSAd, sizes the
 * ticker to that count and starts at entry 0. Navigation wraps the index and skips hidden entries,
 * loading store info into the next and current views.
 */
using UnityEngine;

public class MapViewerStoreComponent : MapViewerBaseComponent
{
    public MapViewerStoreComponent() : base() { }

    public override void Enter()
    {
        itemsCount = 0;
        for (int a = 0; a < Data.iap.Length; a++)
        {
            if (Data.iap[a].IsValidOnThisPlatform() && Data.iap[a] != Data.iap.fakeTvOSAd && Data.iap[a].displayOnStore) { itemsCount++; }
        }

        mapTicker.Init(0, itemsCount);
        currentMapIndex = 0;
        base.Enter();
    }

    protected override MapViewerBase InstantiateMap(MapViewerBase prefab)
    {
        return UnityEngine.Object.Instantiate(prefab as MapViewerStore);
    }

    protected override void ValidateMapIndex(ref int index, bool directionDown)
    {
        // Wraps the index: -1 becomes the last entry and Length becomes 0.
        if (index < 0) { index = Data.iap.Length - 1; }
        else if (index >= Data.iap.Length) { index = 0; }

        // A hidden entry is skipped one step further in the travel direction, then checked again,
        // wrapping as needed.
        if (!Data.iap[index].IsValidOnThisPlatform() || !Data.iap[index].displayOnStore)
        {
            if (directionDown) { index--; }
            else { index++; }
            ValidateMapIndex(ref index, directionDown);
            return;
        }

        (NextMap as MapViewerStore).SetStoreInfo(Data.iap[index], true);
        (CurrentMap as MapViewerStore).SetStoreInfo(Data.iap[currentMapIndex], false);
    }

    protected override void SetTickerValue(int value)
    {
        // Ticker values are one-based, so subtract one to get an entry index.
        value--;
        if (currentMapIndex == -1 || value < 0 || value >= Data.iap.Length || Data.iap[value] == Data.iap.fakeTvOSAd || !Data.iap[value].displayOnStore)
        {
            mapTicker.currentDisplayedText = mapTicker.currentIndex.ToString();
            mapTicker.SetText("-");
            mapTicker.currentIndex = 0;
            return;
        }

        // The displayed value is the current entry's one-based position among platform-valid
        // entries.
        value = 0;
        for (int a = 0; a < Data.iap.Length; a++)
        {
            if (Data.iap[a].IsValidOnThisPlatform())
            {
                value++;
                if (Data.iap[a] == Data.iap[currentMapIndex]) { mapTicker.SetValue(value); return; }
            }
        }
    }

    public void UnloadMapAvatars()
    {
        (CurrentMap as MapViewerStore).UnloadAvatar();
        (NextMap as MapViewerStore).UnloadAvatar();
    }
}
