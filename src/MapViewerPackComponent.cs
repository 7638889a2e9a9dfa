/*
 * Configures the pack carousel. Adult users get all packs and other users get one, and local
 * single-player adds a tutorial entry at index -1. ValidateMapIndex wraps indices for each mode,
 * fills both slots from pack data or tutorial text, and hands the new slot to the settings screen.
 * In local single-player the ticker is shifted by one, so the tutorial counts as the first entry.
 */
using UnityEngine;

public class MapViewerPackComponent : MapViewerBaseComponent
{
    public override void Enter()
    {
        if (RiskUser.IsAdult){ 
            itemsCount = Data.packs.Length; 

        } else { 
            itemsCount = 1;
        }
        if(Config.setupGameType == Config.eGameSetupType.localSingle)
        {
            // The extra item is the tutorial at index -1. For example, 5 packs give an itemsCount
            // of 6 and indices from -1 to 4.
            itemsCount += 1;
        }

        mapTicker.Init(1, itemsCount);

        // Outside local single-player, -1 is not a valid index, so a fresh viewer starts on pack
        // 0. In local single-player the index stays -1, the tutorial.
        if (currentMapIndex == -1 && Config.setupGameType != Config.eGameSetupType.localSingle)
        {
            currentMapIndex = 0;
        }
        base.Enter();
    }

    protected override MapViewerBase InstantiateMap(MapViewerBase prefab)
    {
        return Object.Instantiate(prefab as MapViewerPack);
    }

    protected override void ValidateMapIndex(ref int index, bool directionDown)
    {
        // Going past the last index wraps to the first. In local single-player with itemsCount 6,
        // index 5 becomes -1; otherwise, an index equal to itemsCount becomes 0.
        if (Config.setupGameType == Config.eGameSetupType.localSingle ? index >= itemsCount - 1 : index >= itemsCount)
        {
            if (Config.setupGameType == Config.eGameSetupType.localSingle)
            {
                index = -1;
            }
            else
            {
                index = 0;
            }
        }
        else if ((Config.setupGameType != Config.eGameSetupType.localSingle && (index == -1)) || index < -1)
        {
            // Reached for -1 outside local single-player, or for anything below -1, and wraps to
            // the last pack. For example, itemsCount 6 in local single-player gives 4, and
            // itemsCount 5 in other modes also gives 4.
            if (Config.setupGameType == Config.eGameSetupType.localSingle)
            {
                index = itemsCount - 2;
            }
            else {
                index = itemsCount - 1;
            }
        }

        if(index == -1)
        {
            // Index -1 loads the classic pack and then overrides its text with the tutorial name
            // and description.
            NextMap.SetInfo(Data.packs.classic, true);
            ((NextMap as MapViewerPack)).SetTutorialInfo(Data.copy.mapPack_name_tutorial.copy, Data.copy.mapPack_desc_tutorial.copy);
        } else
        {
            NextMap.SetInfo(Data.packs[index], true);
        }

        // CurrentMap still shows the previous index, because currentMapIndex is updated only after
        // this method returns.
        if (currentMapIndex == -1)
        {
            CurrentMap.SetInfo(Data.packs.classic, false);
            ((CurrentMap as MapViewerPack)).SetTutorialInfo(Data.copy.mapPack_name_tutorial.copy, Data.copy.mapPack_desc_tutorial.copy);
        } else
        {
            CurrentMap.SetInfo(Data.packs[currentMapIndex], false);
        }
        UIManager.settingsMap.SetActiveMap(NextMap as MapViewerPack);
    }

    protected override void SetTickerValue(int value)
    {
        if(Config.setupGameType == Config.eGameSetupType.localSingle)
        {
            // The base already passes index + 1. Adding one more makes the tutorial at -1 show as
            // 1 and pack 0 as 2.
            mapTicker.SetValue(value + 1);
        } else
        {
            mapTicker.SetValue(value);
        }
    }

    public DataTypes.Packs selectedPack
    {
        get
        {
            // Returns null for the tutorial index -1 or for any out-of-range index.
            if (currentMapIndex < 0 || currentMapIndex >= Data.packs.Length) return null;
            return Data.packs[currentMapIndex];
        }
    }

    public void UnloadMapAvatars()
    {
        (CurrentMap as MapViewerPack).UnloadAvatar();
        (NextMap as MapViewerPack).UnloadAvatar();
    }
}
