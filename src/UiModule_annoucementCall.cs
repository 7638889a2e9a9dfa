using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Data holder for one announcement; only stores the given values, so unitsReceived may be null for
/// types other than 'units received'.
/// </summary>
public class UiModule_annoucementCall {

	//data
	public UiModule_announcement.eType type;
	public Player player; //player: the reinforcement call was declared for
	public int countCards; //call: amout of units that were declared for the reinforcement

	//only available for 'units received'
	public UiModule_annoucementUnitsReceived unitsReceived;

	//constructor
	public UiModule_annoucementCall(UiModule_announcement.eType type, Player player, int countCards, UiModule_annoucementUnitsReceived unitsReceived){
		this.type = type;
		this.player = player;
		this.countCards = countCards;
		this.unitsReceived = unitsReceived;
	}

}
