/*
 * Makes one claim move per call. While unowned countries remain, it claims one of them; after
 * that, it adds a unit to a country the player already owns. Each branch highlights the country,
 * waits, claims, shows a +1 label unless fast-forwarding, waits again and advances the game,
 * re-checking isStillActive after each wait. At the end it calls NextAction to re-arm the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The complete AI action on claim. We will use this to overwrite the protected stuff and determine where to claim/place troops

public class AIClaim {
	
	protected Player _player;
	
	public AIClaim( Player player ) {
		_player = player;
	}
	
	public virtual IEnumerator ExecuteAction() {
        Country[] claimableCountries = GetClaimableCountries();
        // Unowned countries come first. Only when none are left does the AI place units on its own
        // countries.
        if( claimableCountries.Length > 0 ) {
            // claim remaining empty countries
            Country countryClaim = _player.currentAI.helper.GetChoice<Country>( "Which country to claim " + claimableCountries.Length + "x", GetClaimCountry, claimableCountries );
            // The country is highlighted before the wait, so it shows while the AI pauses.
            UIManager.game.action.TriggerSelection( true, countryClaim );
            yield return new WaitForSeconds( _player.currentAI.time.GetBeforeActionTime() );
            // isStillActive is re-checked because control may have changed during the wait. A
            // failed claim only logs and does not advance the game.
            if( _player.currentAI.isStillActive && GameManager.game.Claim( countryClaim ) ) {
                if( _player.currentAI.time.isFastForward == false ) { UIManager.game.action.TriggerLabel( true, countryClaim.position, "+1", _player.color ); }
                UIManager.game.OnUpdateState();
                yield return new WaitForSeconds( _player.currentAI.time.GetNextPhaseTime() );
                // Next is skipped if the AI lost its turn during the second wait, so the game does
                // not advance twice.
                if( _player.currentAI.isStillActive ) { GameManager.game.Next(); }
                UIManager.game.OnUpdateState();
            } else {
                Debug.Log( "Something went wrong claiming: " + countryClaim.name );
            }
        } else {
            // claim units specifically chosen country, or just in general
            Country countryClaim = _player.currentAI.helper.GetChoice<Country>( "Which country to place claim units", GetClaimUnitsCountry, _player.countriesOwn );
            UIManager.game.action.TriggerSelection( true, countryClaim );
            yield return new WaitForSeconds( _player.currentAI.time.GetBeforeActionTime() );
            if( _player.currentAI.isStillActive && GameManager.game.Claim( countryClaim ) ) {
                if( _player.currentAI.time.isFastForward == false ) { UIManager.game.action.TriggerLabel( true, countryClaim.position, "+1", _player.color ); }
                UIManager.game.OnUpdateState();
                yield return new WaitForSeconds( _player.currentAI.time.GetNextPhaseTime() );
                if( _player.currentAI.isStillActive ) { GameManager.game.Next(); }
                UIManager.game.OnUpdateState();
            } else {
                Debug.Log( "Something went wrong claiming: " + countryClaim.name );
            }
        }
        // Both branches end here, so the AI loop continues whether the claim succeeded or failed.
        _player.currentAI.NextAction();
        yield break;
	}
	
	public virtual void StopAction() {}
	
	protected virtual AIParam<Country> GetClaimCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<Country> GetClaimUnitsCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	
	/// <summary>
	/// A country counts as claimable exactly when it has no player. An empty array sends
	/// ExecuteAction into the own-countries branch.
	/// </summary>
	protected virtual Country[] GetClaimableCountries() {
		List<Country> result = new List<Country>();
		foreach( Country country in PackManager.map.countries ){
			if( country.player == null ){
				result.Add( country );
			}
		}
		return result.ToArray();
	}
}
