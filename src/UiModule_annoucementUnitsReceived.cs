using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Data holder for a units-received breakdown; continentBonuses and continentNames are meant to be
/// read index by index as pairs.
/// </summary>
public class UiModule_annoucementUnitsReceived {

	//data
	public Player player; //player we calculated the units
	public int countriesBonus;
	public int countriesCount;
	/// <summary>
	/// Read together with continentNames by index; the constructor does not check that both arrays
	/// have equal length.
	/// </summary>
	public int[] continentBonuses; //amout of each existing continent
	public string[] continentNames; //all continent names

	//constructor
	public UiModule_annoucementUnitsReceived(Player player, int countriesBonus, int countriesCount, int[] continentBonuses, string[] continentNames){
		this.player = player;
		this.countriesBonus = countriesBonus;
		this.countriesCount = countriesCount;
		this.continentBonuses = continentBonuses;
		this.continentNames = continentNames;
	}

}
