/*
 * The base attack phase: its ExecuteAction only waits one frame. Its protected decision hooks
 * return the given candidate with a Random.value, and subclasses override them. ClearLastCountries
 * empties _lastCountries, and the fortify phase calls it at the end of each turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The actual attack 

public class AIAttack {
	
	protected Player _player;
	protected List<Country> _lastCountries;
	
	public AIAttack( Player player ) {
		_player = player;
		_lastCountries = new List<Country>();
	}
	
	// Executed per action call. This where all the attack logic should be stored.
	public virtual IEnumerator ExecuteAction() { yield return new WaitForEndOfFrame(); }
	
	public void ClearLastCountries(){ _lastCountries = new List<Country>(); }
	
	protected virtual AIParam<bool> ShouldAttack( bool doAttack, params object[] args ) { return new AIParam<bool>( doAttack, Random.value ); }
	protected virtual AIParam<Country> GetSourceCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<Country> GetTargetCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<int> GetMoveUnitsAmount( int value, params object[] args ) { return new AIParam<int>( value, Random.value ); }
	
	/// <summary>
	/// countries[0] is the attacker and countries[1] the target; the target's count is overwritten,
	/// not added to. Example: with 10 units at the source and countUnits 4, the target gets 4 and
	/// the source keeps 6. The units UI then supplies the players and unit counts for the network
	/// attack message.
	/// </summary>
	private void OnConfirmUnitsIfWin( int countUnits, Country[] countries, bool isAutoExecute ) {
		countries[ 1 ].units = countUnits;
		countries[ 0 ].units -= countUnits;
		
		int[] units;
		Player[] players;
		UIManager.game.units.GetArguments( out players, out units );
		NetworkRisk.Attack( countries[ 0 ], countries[ 1 ], players[ 0 ], players[ 1 ], units[ 0 ], units[ 1 ] );
		NetworkRisk.RefreshState();
		UIManager.game.OnUpdateState();
	}
}
