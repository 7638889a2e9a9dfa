/*
 * Plain data holders. GameAnnouncementCall bundles an announcement type with a player, a card
 * count and an optional units breakdown. GameAnnouncementUnitsReceived carries a player's
 * territory bonus and territory count, plus per-continent bonus and name arrays.
 */
using UnityEngine;

public class GameAnnouncementCall
{
	public GameAnnouncement.eType type;
	public int countCards;
	public Player player;
	public GameAnnouncementUnitsReceived unitsReceived;

	public GameAnnouncementCall (GameAnnouncement.eType type, Player player, int countCards, GameAnnouncementUnitsReceived unitsReceived)
	{
		this.type = type;
		this.player = player;
		this.countCards = countCards;
		this.unitsReceived = unitsReceived;
	}
}

public class GameAnnouncementUnitsReceived
{
	public int countriesBonus;
	public int countriesCount;
	public Player player;
	public int[] continentBonuses;
	public string[] continentNames;

	public GameAnnouncementUnitsReceived(Player player, int countriesBonus, int countriesCount, int[] continentBonuses, string[] continentNames) 
	{
		this.player = player;
		this.countriesBonus = countriesBonus;
		this.countriesCount = countriesCount;
		this.continentBonuses = continentBonuses;
		this.continentNames = continentNames;
	}
}
