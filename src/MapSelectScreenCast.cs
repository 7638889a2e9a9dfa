/*
 * Map selection screen of the cast display, built on the shared settings screen. It hides the
 * player strip on entry and ignores map and info updates unless UIManagerCast reports a
 * connection.
 */
using DG.Tweening;
using UnityEngine;

public class MapSelectScreenCast : SettingsScreenCast
{
    public MapSelectScreenCast() : base(eState.settingsMap)
    {

    }

    public override void Enter()
    {
        base.Enter();
        Get<Transform>(gameObject, "bgPlayers").gameObject.SetActive(false);
    }

    public override void SetMap(DataTypes.Packs pack)
    {
        if (!UIManagerCast.isConnected) return;
        base.SetMap(pack);
        // A null pack sends the cast back to idle. Otherwise the flow goes to this same
        // settingsMap state.
        if (pack == null)
        {
            UIManagerCast.Goto(eState.idle);
        }
        else
        {
            UIManagerCast.Goto(eState.settingsMap);
        }
    }

    public override void UpdateInfo(
        string mapName, int gamemode, string setup, string timer, string cards, string players, string gameID, string difficulty)
    {
        if (!UIManagerCast.isConnected) return;
        base.UpdateInfo(mapName, gamemode, setup, timer, cards, players, gameID, difficulty);
        // An empty name falls back to the current map's display name from Data.copy, or to blank
        // text when no map is set.
        if (string.IsNullOrEmpty(mapName))
        {
            if (currentMap == null)
            {
                txtMapName.text = string.Empty;
            }
            else
            {
                txtMapName.text = Data.copy[currentMap.displayName].copy;
            }
        }
        else
        {
            txtMapName.text = mapName;
        }
    }
}
