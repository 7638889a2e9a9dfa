/*
 * Ends the AI's turn: it decides whether to fortify, picks a source among the player's countries
 * and a target among those connected to it, then chooses how many units to move. After the move it
 * clears the deploy and attack last-countries lists, waits, switches focus, advances the game and
 * re-arms the AI loop.
 */
using UnityEngine;
using System.Collections;

// The complete AI action for fortifying: moving units between connected countries at the end of a turn.

public class AIFortify {
	
	protected Player _player;
	
	public AIFortify( Player player ) {
		_player = player;
	}
	
	public virtual IEnumerator ExecuteAction() {
        // The choices offered are true and false; with the base ShouldFortify, each gets a
        // Random.value.
        bool shouldFortify = _player.currentAI.helper.GetChoice<bool>( "Should we fortify", ShouldFortify, true, false );
        if( shouldFortify ) {
            Country countryStart = _player.currentAI.helper.GetChoice<Country>( "From where to fortify", GetSourceCountry, _player.currentAI.helper.GetCountries( _player ) );
            // The source is passed as an extra argument, so an overriding GetTargetCountry can
            // score targets relative to it.
            Country countryTarget = _player.currentAI.helper.GetChoice<Country>( "Where to fortify towards", new object[]{ countryStart }, GetTargetCountry, _player.currentAI.helper.GetCountriesConnected( countryStart ) );
            if( countryStart != null && countryTarget != null ) {
                // Candidates run from 1 to units minus 1, so at least one unit stays behind; a
                // source with 5 units gives 1 to 4.
                int countUnits = _player.currentAI.helper.GetChoice<int>( "How many units to transfer", new object[]{ countryStart, countryTarget }, GetUnitsAmount, _player.currentAI.helper.GetIterativeArray( 1, countryStart.units - 1 ) );
                if( _player.currentAI.time.isFastForward == false ) {
                    UIManager.game.action.TriggerSelection( true, countryStart, countryTarget );
                    UIManager.game.action.TriggerArrowsFortify( true, true, countryStart, countryTarget );
                }
                // Waits three times the usual pre-action time so the arrows can be seen.
                yield return new WaitForSeconds( _player.currentAI.time.GetBeforeActionTime() * 3f );
                // Stops without moving units or advancing if the AI lost control during the wait.
                if( _player.currentAI.isStillActive == false ) { yield break; }
                // Labels appear only when the move succeeds and fast-forward is off.
                if( GameManager.game.Fortify( countryStart, countryTarget, countUnits ) && _player.currentAI.time.isFastForward == false ) {
                    UIManager.game.action.TriggerLabel( true, countryStart.position, "-" + countUnits, _player.color );
                    UIManager.game.action.TriggerLabel( true, countryTarget.position, "+" + countUnits, _player.color );
                }
            }
        }

        // clear the AI's last called countries
        _player.currentAI.deploy.ClearLastCountries();
        // Both lists are reset every turn, whether or not a fortify happened.
        _player.currentAI.attack.ClearLastCountries();

        yield return new WaitForSeconds( _player.currentAI.time.GetNextPhaseTime() );
        // Focus changes and the game advances only while still active, so the next turn may start
        // with a different focus.
        if( _player.currentAI.isStillActive ) {
            // change focus
            _player.currentAI.ChangeFocus();
            GameManager.game.Next();
        }

        // Called even when inactive; NextAction then stops the routines and starts nothing.
        _player.currentAI.NextAction();
		yield break;
	}
	
	protected virtual AIParam<bool> ShouldFortify( bool doFortify, params object[] args ) { return new AIParam<bool>( doFortify, Random.value ); }
	protected virtual AIParam<Country> GetSourceCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<Country> GetTargetCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<int> GetUnitsAmount( int units, params object[] args ) { return new AIParam<int>( units, Random.value ); }
}
