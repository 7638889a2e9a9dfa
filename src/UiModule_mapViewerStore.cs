/*
 * Store browser built on the map viewer: each page shows one entry of Data.iap, stepping skips
 * entries not valid on this platform, and the ticker shows the current entry's position counted
 * among valid entries only. Enter sets the count and starting index before base.Enter runs.
 */
using GameExtensions;
using System;
using UnityEngine;

public class UiModule_mapViewerStore : UiModule_mapViewerBase
{
	public UiModule_mapViewerStore()
	{
	}

	public override void Enter()
	{
		// Counts entries that are valid on this platform, excluding fakeTvOSAd, so the ticker
		// range matches what the user can page through.
		itemsCount = 0;
		for (int i = 0; i < Data.iap.Length; i++)
		{
			if (Data.iap[i].IsValidOnThisPlatform() && Data.iap[i] != Data.iap.fakeTvOSAd)
			{
				itemsCount++;
			}
		}
		mapTicker.Init(0, itemsCount);
		currentMapIndex = 0;
		base.Enter();
	}

	protected override MapViewerMapBase InstantiateMap(MapViewerMapBase prefab)
	{
		return UnityEngine.Object.Instantiate(prefab as MapViewerStore);
	}

	protected override void ValidateMapIndex(ref int index, bool directionDown)
	{
		if (index < 0)
		{
			// Wraps around: stepping below the first entry goes to the last, and stepping past the
			// last returns to 0.
			index = Data.iap.Length - 1;
		}
		else if (index >= Data.iap.Length)
		{
			index = 0;
		}

		// Invalid entries are skipped by moving one more step in the same direction and validating
		// again, so at least one entry must be valid.
		if (!Data.iap[index].IsValidOnThisPlatform())
		{
			if (directionDown)
			{
				index = index - 1;
			}
			else
			{
				index = index + 1;
			}
			ValidateMapIndex(ref index, directionDown);
		}
		else
		{
			(NextMap as MapViewerStore).SetStoreInfo(Data.iap[index], true);
			(CurrentMap as MapViewerStore).SetStoreInfo(Data.iap[currentMapIndex], false);
		}
	}

	protected override void SetTickerValue(int value)
	{
		// The incoming value is 1-based; after the decrement it indexes Data.iap directly.
		value--;
		if ((currentMapIndex == -1) || (value < 0) || (value >= Data.iap.Length) || (Data.iap[value] == Data.iap.fakeTvOSAd))
		{
			mapTicker.currentDisplayedText = mapTicker.currentIndex.ToString();
			mapTicker.SetText("-", true);
			mapTicker.currentIndex = 0;
		}
		else
		{
			// Recounts as a 1-based position among valid entries; for example, with entries valid,
			// invalid, valid and currentMapIndex 2, the ticker gets 2.
			value = 0;
			for (int i = 0; i < Data.iap.Length; i++)
			{
				if (Data.iap[i].IsValidOnThisPlatform())
				{
					value++;
					if (Data.iap[i] == Data.iap[currentMapIndex])
					{
						mapTicker.SetValue(value);
						return;
					}
				}
			}
		}
	}

	public void UnloadMapAvatars()
	{
		(CurrentMap as MapViewerStore).UnloadAvatar();
		(NextMap as MapViewerStore).UnloadAvatar();
	}
}
