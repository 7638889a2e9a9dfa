/*
 * Map settings cast screen. It hides the player ticker and, while a cast is connected, shows the
 * map name. Setting or clearing a map switches the cast between this screen and idle.
 */
using UnityEngine;
using TMPro;

public class UiC_settingsMap : UiC_settings
{
    public UiC_settingsMap() : base(eState.settingsMap)
    {
    }

    public override void Enter()
    {
        base.Enter();
        UiC.Get<Transform>(this.gameObject, "bgPlayers").gameObject.SetActive(false);
    }

    public override void SetMap(DataTypes.Packs pack)
    {
        // With no cast connected, neither the stored map nor the screen changes.
        if (UiChromecast.isConnected == false) return;
        base.SetMap(pack);

        if (pack == null)
            UiChromecast.Goto(eState.idle);
        else
            UiChromecast.Goto(eState.settingsMap);
    }

    public override void UpdateInfo(string mapName, int gamemode, string setup, string timer, string cards, string players, string gameID)
    {
        if (UiChromecast.isConnected == false) return;
        base.UpdateInfo(mapName, gamemode, setup, timer, cards, players, gameID);

        // An empty name falls back to the localized display name of the stored map, or to blank
        // when no map is set.
        if (string.IsNullOrEmpty(mapName))
        {
			if (currentMap == null)
				txtMapName.text = string.Empty;
			else
				txtMapName.text = Data.copy[currentMap.displayName].copy;
        }
        else
        {
            txtMapName.text = mapName;
        }
    }
}
