/*
 * Runs a carousel over map packs during game setup. In local single-player, an extra tutorial slot
 * at index -1 comes before the packs. Enter sets the item count and the starting index. The base
 * class then navigates, calling ValidateMapIndex to wrap the index and fill both cards, and
 * SetTickerValue to shift the displayed number past the tutorial.
 */
using DataTypes;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UiModule_mapPackViewer : UiModule_mapViewerBase {
	public DataTypes.Packs selectedPack {
		get {
			if (currentMapIndex < 0 || currentMapIndex >= Data.packs.Length) {
				return null;
			}

			return Data.packs[currentMapIndex];
		}
	}

	public override void Enter() {
		// number of packs
		if (RiskUser.IsAdult) {
			// Non-adult users see only the first pack.
			itemsCount = Data.packs.Length;
		} else {
			itemsCount = 1;
		}

		// plus tutorial
		if (Config.setupGameType == Config.eGameSetupType.localSingle) {
			itemsCount++;
		}

		mapTicker.Init(1, itemsCount);

		// Outside single-player, the carousel starts on the first pack. In single-player, a first
		// entry keeps -1, so the tutorial is shown first.
		if (currentMapIndex == -1 && Config.setupGameType != Config.eGameSetupType.localSingle) {
			currentMapIndex = 0;
		}

		base.Enter();
	}

	protected override MapViewerMapBase InstantiateMap(MapViewerMapBase prefab) {
		return Instantiate((prefab as MapPackViewerMap));
	}

	protected override void ValidateMapIndex(ref int index, bool directionDown) {
		// Example with 3 packs: single-player gives itemsCount 4 and valid indices -1 to 2, so 3
		// wraps to -1 and -2 wraps to 2. Other modes use 0 to 2, so 3 wraps to 0 and -1 wraps to
		// 2.
		if ((Config.setupGameType == Config.eGameSetupType.localSingle) ? (index >= itemsCount - 1) : index >= itemsCount) {
			if (Config.setupGameType == Config.eGameSetupType.localSingle) {
				index = -1;
			} else {
				index = 0;
			}
		} else if ((Config.setupGameType != Config.eGameSetupType.localSingle && index == -1) || index < -1) {
			if (Config.setupGameType == Config.eGameSetupType.localSingle) {
				index = itemsCount - 2;
			} else {
				index = itemsCount - 1;
			}
		}

		if (index == -1) {
			// NextMap gets the target marked current. CurrentMap still holds the outgoing index,
			// because the base class updates currentMapIndex only after this call.
			NextMap.SetInfo(Data.packs.classic, true);
			(NextMap as MapPackViewerMap).SetTutorialInfo(Data.copy.mapPack_name_tutorial.copy, Data.copy.mapPack_desc_tutorial.copy);
		} else {
			NextMap.SetInfo(Data.packs[index], true);
		}

		if (currentMapIndex == -1) {
			CurrentMap.SetInfo(Data.packs.classic, false);
			(CurrentMap as MapPackViewerMap).SetTutorialInfo(Data.copy.mapPack_name_tutorial.copy, Data.copy.mapPack_desc_tutorial.copy);
		} else {
			CurrentMap.SetInfo(Data.packs[currentMapIndex], false);
		}

		UiManager.settingsMap.SetActiveMap(NextMap as MapPackViewerMap);
	}

	protected override void SetTickerValue(int value) {
		if(Config.setupGameType == Config.eGameSetupType.localSingle) {
			// The base class passes index + 1, and single-player adds one more, so the tutorial
			// (-1) shows 1 and the first pack shows 2.
			mapTicker.SetValue(value + 1);
		} else {
			mapTicker.SetValue(value);
		}
	}

	public void UnloadMapAvatars() {
		(CurrentMap as MapPackViewerMap).UnloadAvatar();
		(NextMap as MapPackViewerMap).UnloadAvatar();
	}
}
