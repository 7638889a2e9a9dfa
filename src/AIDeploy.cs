using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The complete AI action for deployment units. We will use this to overwrite the protected stuff and determine where to deploy

public class AIDeploy {
	
	protected Player _player;
	protected List<AIDeployRequest> _deployRequests;
	protected List<Country> _lastCountries;
	
	public AIDeploy( Player player ) {
		_player = player;
		_deployRequests = new List<AIDeployRequest>();
		_lastCountries = new List<Country>();
	}
	
	public virtual IEnumerator ExecuteAction() { yield return new WaitForEndOfFrame(); }
	
	public void ClearLastCountries(){ _lastCountries = new List<Country>(); }
	
	/// <summary>
	/// Base setup has no requests; subclasses build them.
	/// </summary>
	protected virtual List<AIDeployRequest> GetSetup() { return new List<AIDeployRequest>(); }
	
	protected virtual AIParam<Country> GetCountry( Country country, params object[] args ) { return new AIParam<Country>( country, Random.value ); }
	protected virtual AIParam<int> GetUnitsAmount( int amount, params object[] args ) { return new AIParam<int>( amount, Random.value ); }

	protected virtual void AddDeployRequests( Country country, List<AIDeployRequest> requests ) {}
	
	// Get count for the amount of countries the targets of a request, already covered
	protected int GetDeployCountCountriesCovered( AIDeployRequest request, List<Country> countriesCovered ) {
		int res = 0;
		foreach( Country country in request.countryTargets ) {
			if( countriesCovered.Contains( country ) ) {
				res++;
			}
		}
		return res;
	}
}
