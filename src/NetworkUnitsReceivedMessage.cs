/*
 * Holds the bonus figures for one player's unit grant and, when opened, shows them in the game's
 * units-received announcement for that player.
 */
using UnityEngine;

public class NetworkUnitsReceivedMessage
{
    private int idxPlayer;
    private int countriesBonus;
    private int countriesCount;
    private int[] continentBonuses;
    private string[] continentNames;

    public NetworkUnitsReceivedMessage(int idxPlayer, int countriesBonus, int countriesCount, int[] continentBonuses, string[] continentNames)
    {
        this.idxPlayer = idxPlayer;
        this.countriesBonus = countriesBonus;
        this.countriesCount = countriesCount;
        this.continentBonuses = continentBonuses;
        this.continentNames = continentNames;
    }

    public void Open()
    {
        // An index at or beyond the end of the current players array is ignored, so nothing is
        // shown.
        if (this.idxPlayer < GameManager.players.Length)
        {
            Player player = GameManager.players[this.idxPlayer];
            UIManager.game.announcement.Open(GameAnnouncement.eType.unitsReceived, player, 0, new GameAnnouncementUnitsReceived(player, this.countriesBonus, this.countriesCount, this.continentBonuses, this.continentNames));
        }
    }
}
