/*
 * Runs one AI deploy step as a coroutine and supplies the scoring callbacks it uses. ExecuteAction
 * may trade cards first, then re-checks objectives, then deploys one batch of units and hands
 * control back through NextAction. When no units are left, it waits and advances to the next
 * phase. On the first step of a deploy phase, GetSetup builds a plan from the requests
 * AddDeployRequests emits for each owned country and stores it in _deployRequests. The front entry
 * of that list steers GetUnitsAmount and GetCountry, and it is removed after each deploy, so later
 * steps follow the plan in order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class ClassicAIDeploy : AIDeploy
{
	public ClassicAIDeploy(Player player):base(player)
	{
	}	
	
	/// <summary>
	/// Every path out ends in NextAction, either right after a card trade or a new objective, after
	/// a single deploy, or after advancing the phase, so each call places at most one batch.
	/// </summary>
	public override IEnumerator ExecuteAction()
	{
		_player.currentAI.objectives.TryNewObjective();
		
		if(_player.cards.Count>0)
		{	
			// Reset once whenever the player holds any cards, before either trade branch below
			// runs.
			GameManager.game.cards.ResetTradedCardsBonusTroopCounter();
			// At five or more cards no choice is asked: the best match is traded whenever the AI
			// is still active and TradeCards succeeds.
			if(_player.cards.Count>=5)
			{
				if(_player.currentAI.isStillActive&&GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
				{
					Debug.Log("Ai: forced to trade in cards, now has "+_player.cards.Count+" cards");
					GameManager.game.cards.RPCIfGotBonusTroops();
					// Traded cards can bring bonus troops, so objectives are re-evaluated, and if
					// one is now set the step ends early to re-plan with it.
					_player.currentAI.objectives.TryNewObjective();
					
					if(_player.currentAI.objectives.current!=null)
					{
						_player.currentAI.NextAction();
						yield break;	
					}
				}
			}
			else if(_player.cards.Count>=3)
			{
				// Three or four cards: the trade is optional and is decided by GetChoice, which
				// scores true and false with the cards' GetTradeCards.
				bool doTrade = _player.currentAI.helper.GetChoice<bool>("Should we trade cards",_player.currentAI.cards.GetTradeCards,true,false);
				if(doTrade&&_player.currentAI.isStillActive&&GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
				{
					GameManager.game.cards.RPCIfGotBonusTroops();
					_player.currentAI.objectives.TryNewObjective();
					if(_player.currentAI.objectives.current!=null)
					{
						_player.currentAI.NextAction();
						yield break;	
					}
				}
			}
		}
		
		if (_player.Units>0) 	
		{
			// Without a valid objective, a new one is tried first; if one appears, this step ends
			// so the next action starts from it.
			if (_player.Units>0&&!_player.currentAI.objectives.HasValidObjective())
			{
				_player.currentAI.objectives.TryNewObjective();
				if(_player.currentAI.objectives.current!=null)
				{
					_player.currentAI.NextAction();
					yield break;
				}
			}
			
			// Get a plan of what where we want to deploy ideally
			if(_player.Units>0&&_player.unitsInitial==_player.Units)
			{
				// Built only when Units still equals unitsInitial, which means nothing has been
				// deployed yet this phase. Later steps reuse and consume the same list.
				_deployRequests = GetSetup();
			}
			
			// Get the amount of units used
			int amount = _player.currentAI.helper.GetChoice<int>("How many units should we deploy", GetUnitsAmount, _player.currentAI.helper.GetIterativeArray(1,_player.Units));
			
			// Get the country to deploy to
			Country country = _player.currentAI.helper.GetChoice<Country>("Which country should we deploy to", new object[]{amount}, GetCountry, _player.currentAI.helper.GetCountries(_player));
			// Falls back to the first owned country if the choice returned null; null is kept only
			// when the player owns no countries.
			if(country==null&&_player.countriesOwn.Length>0)
			{
				country = _player.countriesOwn[0]; // Stupidity check.... logic above sometimes randomly doesn't select a country
			}
			if(country!=null)
			{
				// Keeps each deployed-to country once in _lastCountries.
				if(!_lastCountries.Contains(country))
				{
					_lastCountries.Add (country);
				}
				
				UIManager.game.action.TriggerLabel(true,country.position,"+"+amount,_player.color);
				UIManager.game.action.TriggerSelection(true,new Country[]{country});
				// The deploy happens only after this delay, so the AI can stop being active in the
				// meantime; that is why isStillActive is checked again below.
				yield return new WaitForSeconds(_player.currentAI.time.GetBeforeActionTime());
				
				if(_player.currentAI.isStillActive)
				{
					GameManager.game.Deploy(country,amount);
					if(_deployRequests.Count>0)
					{
						// Drops the front request after a deploy, even if the chosen amount
						// differed from its spend, so the next step scores against the following
						// request.
						_deployRequests.RemoveAt(0);
					}
				}
				
				_player.currentAI.NextAction();
				yield break;
			}
			else if(_player.currentAI.objectives.current!=null)
			{
				// Reached only when no country was found and no owned country exists while an
				// objective is set; the step then falls through to the phase change.
				Debug.Log ("Oops we have to deploy but we couldn't find the next path Item ");
				AIPathFinding.DebugCountryNames(_player.currentAI.objectives.current.path);
			}
		}
	
		// Reached when no units remain or no country could be chosen.
		yield return new WaitForSeconds(_player.currentAI.time.GetNextPhaseTime());	
		if(_player.currentAI.isStillActive)
		{
			// The phase advances only while the AI is active, but NextAction runs either way.
			GameManager.game.Next(false);
		}
		_player.currentAI.NextAction();
				
		yield break;
	}
	

	
	/// <summary>
	/// Greedy plan: requests are sorted by Sort, highest first. Each one needs max(0,
	/// ceil(unitsRequired) - units at its start); for example 7.2 required with 3 present needs 8 -
	/// 3 = 5. A request is funded only if its start is not yet covered, its targets are not all
	/// covered, and the amount fits in what is available. Leftover units are then spread over the
	/// strengthen requests.
	/// </summary>
	protected override List<AIDeployRequest> GetSetup()
	{
		Country[] countries = _player.currentAI.helper.GetCountries(_player);
		List<AIDeployRequest> requests = new List<AIDeployRequest>();
		List<AIDeployRequest> usedRequests = new List<AIDeployRequest>();
		foreach(Country country in countries)
		{
			AddDeployRequests(country,requests);
		}
		
		requests = requests.OrderByDescending(o=>o.Sort).ToList(); 
		
		List<Country> coveredTargets = new List<Country>();
		List<Country> coveredStarts = new List<Country>();
		int available = _player.Units;
		foreach(AIDeployRequest request in requests)
		{
			int amount = Mathf.Max(0,Mathf.CeilToInt(request.unitsRequired)-request.countryStart.units);
			
						
			// Debug columns: group number, score, the required units with the extra needed and the
			// units present, the question, the start country name and the message.
			string[] output = new string[]
			{
				((int)request.group).ToString(),
				AIDebug.CapLength(AIDebug.FormatP(request.score),5),
				"req.: "+AIDebug.CapLength(Mathf.CeilToInt(request.unitsRequired).ToString(),2)+" (<color=#ff4e25>"+AIDebug.CapLength(amount.ToString(),2)+"</color>/"+AIDebug.CapLength(request.countryStart.units.ToString(),2)+")\t",
				AIDebug.CapLength(request.debugQuestion+"?",28),
				AIDebug.CapLength(request.countryStart.name,16),
				request.debugMessage
			};		
			string selection=string.Empty;
			
			string debugStuff = ", [<color=#4b9040>"+output[0]+"</color>.], <color=#f43fff>"+output[1]+"</color> "+output[2]+", <color=#0ffff1>"+output[3]+"</color>, <color=#2f87ff>"+output[4]+"</color>\t"+output[5];	
			if(coveredStarts.Contains(request.countryStart))
			{
				selection = AIDebug.CapLength("Already covered",16)+debugStuff;
				continue;
			}						
			
			// Skipped when GetDeployCountCountriesCovered reports at least as many covered targets
			// as this request has.
			if(GetDeployCountCountriesCovered(request,coveredTargets)>=request.countryTargets.Length)
			{
				selection = AIDebug.CapLength("All Trgt Covered",16)+debugStuff;
				continue;
			}
			
			if(amount>available)
			{
				selection = AIDebug.CapLength("Not enough units ["+available+"]",16)+debugStuff;
				// A strengthen request that cannot be funded is still kept, with no spend added,
				// so it can receive leftover units below.
				if(request.group==AIDeployRequest.eGroup.strengthen)
				{
					usedRequests.Add(request);
				}
				continue;
			}
			else
			{
				selection = "<color=#ffa200>"+AIDebug.CapLength("Deploy "+amount,16)+"</color>"+debugStuff;
			}
			
			if(!coveredStarts.Contains(request.countryStart))
			{
				coveredStarts.Add(request.countryStart);
			}
			foreach(Country countryTarget in request.countryTargets)
			{
				if(!coveredTargets.Contains(countryTarget))
				{
					coveredTargets.Add (countryTarget);
				}
			}
			// Requests are mutated in place; spend is what GetUnitsAmount later matches against.
			request.spend+=amount;
			available-=amount;		
			if(request.group==AIDeployRequest.eGroup.strengthen)
			{
				usedRequests.Add (request);
			}
		}
		
		// Guarantees at least one place to send units: the top-sorted request, or else a
		// strengthen request on the first owned country that asks for all available units.
		if(usedRequests.Count==0) // Make sure we at least have one place where we use our units even if it's at risk
		{
			if(requests.Count>0)
			{
				usedRequests.Add(requests[0]);
			}
			else
			{
				// No request objective at all, probably because we don't want to attack anymore (last plan accomplished for example), so just deploy at random spot
				usedRequests.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen,_player.countriesOwn[0],new Country[]{},available,1f,string.Empty,string.Empty));
			}
		}
		
		// Distribute left over troops over 
		if(available>0)
		{
			// Even share per used request, at least 1. For example, 7 available over 3 requests
			// rounds 2.33 to 2, and the requests receive 2, 2 and 2, leaving 1 unplaced by the
			// plan.
			int idealUnitsPerRequest = Mathf.Max(1,Mathf.RoundToInt(available/(float)usedRequests.Count));
			for(int i=0;i<usedRequests.Count;i++)
			{
				// When less than the share remains, the request takes what is left; at 0 it is
				// skipped.
				int request = (available-idealUnitsPerRequest)<0?available:idealUnitsPerRequest;
				if(request>0)
				{
					usedRequests[i].spend+=request;
					available-=request;
				}
			}
		}
		
		// Remover duplicate CountryStart 
		Dictionary<Country,AIDeployRequest> countryStartUnique = new Dictionary<Country,AIDeployRequest>();
		// When several used requests share a start country, their spend is folded into the first
		// one and the others are zeroed, so they drop out below.
		foreach(AIDeployRequest request in usedRequests)
		{
			if(!countryStartUnique.ContainsKey(request.countryStart))
			{
				countryStartUnique.Add (request.countryStart,request);
			}
			else
			{
				AIDeployRequest addToRequest = countryStartUnique[request.countryStart];
				addToRequest.spend+=request.spend;
				request.spend=0;
			}
		}
		
		List<AIDeployRequest> finalRequests = new List<AIDeployRequest>();
		// Keeps the sorted order of requests and only funded entries, so _deployRequests[0] is the
		// highest-sorted request with spend.
		foreach(AIDeployRequest request in requests)
		{
			if(request.spend>0)
			{
				finalRequests.Add (request);
			}
		}
				
		return finalRequests;
	}
	/// <summary>
	/// Score for deploying to this country. With a plan, only the front request's start scores 1.
	/// With a valid objective, only its start scores 1. Otherwise the score is a focus-weighted sum
	/// of helper and goal scores.
	/// </summary>
	protected override AIParam<Country> GetCountry(Country country, params object[] args)
	{
		// If we already have set up our plan of where we should deploy and from where then stick to it
		if(_deployRequests.Count>0)
		{
			return new AIParam<Country>(country,country==_deployRequests[0].countryStart?1f:0f,_deployRequests[0].debugQuestion+", "+_deployRequests[0].debugMessage);
		}
		
		if(_player.currentAI.objectives.HasValidObjective())
		{
			bool likely = _player.currentAI.objectives.current.countryStart==country;
			return new AIParam<Country>(country,likely?1f:0f,"We have a mission, start with "+_player.currentAI.objectives.current.countryStart.name);				
		}
		
	
		Player continentBiggestPlayer = _player.currentAI.helper.GetContinentStrongestPlayer(country.continent);
		
		int unitsToAdd = (int)args[0];
		// Units available to attack after deploying, one less than the new total: 3 present plus 4
		// added gives 6. The goal functions receive it as unitsAttack.
		int amountUnitsAfter = (country.units+unitsToAdd)-1;
		
		float scoreEnemyStrength = _player.currentAI.helper.GetEnemyStrength(country);
		float scoreChanceDefeat = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
		// Stays 0 here, so its weighted terms add nothing to the sums below.
		float scorePlayersDeployedHere = 0f;
		
		float scoreContinentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent,_player);
		// Set to a full 1 when the continent's strongest player is an AI; otherwise it is 1 minus
		// that player's share of the continent.
		float scoreContinentOtherPlayerThreat = continentBiggestPlayer.isAi?1f:1f-_player.currentAI.helper.GetContinentOwnership(country.continent,continentBiggestPlayer);
		float scoreContinentCountryBorderWeakness = _player.currentAI.helper.GetBorderWeakness(country);
		
		float scoreLowertCardsSuperior =  _player.currentAI.goals.GetCardsSuperiorGoal(amountUnitsAfter,country,country.Enemies);
		float scoreGetContinentSuperior = 	_player.currentAI.goals.GetContinentSuperiorGoal(amountUnitsAfter,country,country.Enemies);
		
		string debug = string.Empty;
		AIDebug.DebugFormat(ref debug,"superCards",scoreLowertCardsSuperior,scoreLowertCardsSuperior>0.5f);
		AIDebug.DebugFormat(ref debug,"superConti",scoreGetContinentSuperior,scoreGetContinentSuperior>0.5f);
		AIDebug.DebugFormat(ref debug,"enemyStr",scoreEnemyStrength,scoreEnemyStrength>0.5f);
		AIDebug.DebugFormat(ref debug,"borderWeak",scoreContinentCountryBorderWeakness,scoreContinentCountryBorderWeakness>0.5f);
		AIDebug.DebugFormat(ref debug,"battleDefeat",scoreChanceDefeat,false);
		AIDebug.DebugFormat(ref debug,"delpoyed",scorePlayersDeployedHere,false);
		AIDebug.DebugFormat(ref debug,"continent_own",scoreContinentOwnership,scoreContinentOwnership>=0.75f);
		AIDebug.DebugFormat(ref debug,"continent_botOwn",scoreContinentOtherPlayerThreat,false);
		
		// The continents and defensive focuses share the same weights; an unknown focus gets a
		// random score.
		switch(_player.currentAI.focus)
		{	
		case AI.Focus.agressive:
			return new AIParam<Country>(country,50f*scoreLowertCardsSuperior+50f*scoreGetContinentSuperior+
				20f*scoreContinentCountryBorderWeakness+20f*scoreEnemyStrength+10f*scoreChanceDefeat+10f*scoreContinentOwnership+5f*scorePlayersDeployedHere,debug);
		case AI.Focus.continents:
			return new AIParam<Country>(country,20f*scoreContinentCountryBorderWeakness+20f*scoreEnemyStrength+7f*scoreContinentOwnership+5f*scorePlayersDeployedHere,debug);
		case AI.Focus.defensive:
			return new AIParam<Country>(country,20f*scoreContinentCountryBorderWeakness+20f*scoreEnemyStrength+7f*scoreContinentOwnership+5f*scorePlayersDeployedHere,debug);
		case AI.Focus.playerFriendly:
			return new AIParam<Country>(country,10f*scoreContinentOtherPlayerThreat+10f*scoreChanceDefeat*scoreContinentOtherPlayerThreat+10f*scoreContinentCountryBorderWeakness+5f*scorePlayersDeployedHere,debug);
		default:
			return new AIParam<Country>(country,UnityEngine.Random.value);
		}
	}
	
	/// <summary>
	/// Scores a candidate amount from the 1..Units range. A plan favours exactly the front
	/// request's spend, a valid objective favours placing every unit, and a player with three or
	/// fewer countries favours an even split. Otherwise the focus shapes the curve.
	/// </summary>
	protected override AIParam<int> GetUnitsAmount(int amount, params object[] args)
	{
		// If we already have set up our plan of where we should deploy and from where then stick to it
		if(_deployRequests.Count>0)
		{
			return new AIParam<int>(amount,amount==_deployRequests[0].spend?1f:0f,"DS: "+_deployRequests[0].spend+", "+_deployRequests[0].debugMessage+", "+_deployRequests[0].debugMessage);
		}
		
		// With a single unit, 1 is the only candidate and it scores 1.
		if(amount==1&&_player.Units==1)
		{
			return new AIParam<int>(amount,1f);	// If we only have one we have to select one	
		}
		
		if(_player.currentAI.objectives.HasValidObjective())
		{
			bool likely = amount == _player.Units;
			return new AIParam<int>(amount,likely?1f:0f,"We have a mission, place maximum units of "+_player.Units);				
		}
		
		if(_player.countriesOwn.Length<=3)
		{
			// Even split across owned countries; for example 6 units over 3 countries gives an
			// ideal of 2.
			float idealDistributedUnits=(_player.Units/(float)_player.countriesOwn.Length);
			float scoreClose = _player.currentAI.helper.GetScoreTowardsIdeal(amount,idealDistributedUnits);
			return new AIParam<int>(amount,scoreClose,"Close to ideal of "+idealDistributedUnits);
		}
		else
		{
			switch(_player.currentAI.focus)
			{			
			case AI.Focus.agressive:
				// Aggressive scores rise linearly with the amount, so deploying all units scores
				// 1.
				return new AIParam<int>(amount,amount/(float)_player.Units);
			case AI.Focus.continents:
			case AI.Focus.defensive:
				float f = amount/(float)_player.Units;
				// Peaks at half the units: with 10 units, an amount of 5 scores 1, 2 scores 1 -
				// 0.3/0.5 = 0.4, and 10 scores 0.
				float rank = (1f-Mathf.Abs(f-0.5f)/0.5f);
				return new AIParam<int>(amount,rank);
			case AI.Focus.playerFriendly:
				// Player-friendly scores favour small amounts, so deploying all units scores 0.
				return new AIParam<int>(amount,1f-amount/(float)_player.Units);
			default:
				return new AIParam<int>(amount,UnityEngine.Random.value);
			}
		}
	}
	
	
	
	/// <summary>
	/// Emits candidate requests for one owned country. A country with no enemies adds nothing. If
	/// the objective attacks from here, only one objective request is added. Otherwise it can add:
	/// a takeover request per adjacent enemy player, a continent takeover, a continent-bonus steal
	/// and a border strengthen.
	/// </summary>
	protected override void AddDeployRequests(Country country,List<AIDeployRequest> requests)
	{
		Country[] targets = country.EnemiesContinent;
		Country[] enemies = country.Enemies;
		
		if(enemies.Length==0)
		{
			return;	
		}
		
		if(_player.currentAI.objectives.HasValidObjective()&&_player.currentAI.objectives.current.GetAttackStartFrom()==country)
		{
			requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.objective,country,_player.currentAI.objectives.current.path,_player.currentAI.objectives.current.unitsAttackRequired,1f,"Objective Take "+_player.currentAI.objectives.current.countryTargets.Length,string.Empty));
			return;
		}
		#region Collect some data
		List<Player> enemyPlayers = new List<Player>();
		foreach(Country enemy in country.Enemies)
		{
			if(!enemyPlayers.Contains(enemy.player))
			{
				enemyPlayers.Add(enemy.player);
			}
		}
		
		float neededToConquerContinent = _player.currentAI.helper.GetConquerMinUnitsRequired(targets);
		float enemyStrength = _player.currentAI.helper.GetEnemyStrength(country);
		float continentOwnership =_player.currentAI.helper.GetContinentOwnership(country.continent,_player);
		float borderWeakness = _player.currentAI.helper.GetBorderWeakness(country);
		string debugMessage = string.Empty;
		AIDebug.DebugFormat(ref debugMessage,"enmyCont",targets.Length,false);
		AIDebug.DebugFormat(ref debugMessage,"enmyLink",enemies.Length,false);
		AIDebug.DebugFormat(ref debugMessage,"attackNeedCont",Mathf.RoundToInt(neededToConquerContinent),false);
		AIDebug.DebugFormat(ref debugMessage,"enmyStr",enemyStrength,enemyStrength>=0.6f);
		AIDebug.DebugFormat(ref debugMessage,"contMine",continentOwnership,false);
		AIDebug.DebugFormat(ref debugMessage,"borderWeak",borderWeakness,borderWeakness>=0.6f);
		#endregion
		
		float score = 0f;
		if(country.Enemies.Length>0)
		{
			List<Player> checkedPlayer = new List<Player>();
			foreach(Country enemy in country.Enemies)
			{
				if(!checkedPlayer.Contains(enemy.player))
				{
					checkedPlayer.Add(enemy.player);
					// Paths run from this country to any country that enemy owns; only the first
					// path found is used.
					AIPath[] pathsEnemy = AIPathFinding.Search(AIPathFinding.eMode.cross,country,enemy.player.countriesOwn);
					if(pathsEnemy.Length>0)
					{
						float unitsRequiredEnemy = AIPathFinding.GetUnitsAttackMove(_player,pathsEnemy[0].path.ToArray());
						// Share of the required units already standing here, clamped to 0..1.
						float mensWeAlreadyHave = Mathf.Clamp01(country.units/unitsRequiredEnemy);
						// Fewer distinct neighbouring players scores higher: with 4 players and 2
						// of them adjacent, 1 - 2/3 is about 0.33.
						float playerComp = 1f-enemyPlayers.Count/(GameManager.players.Length-1f);
						float playerThreat =enemy.player.countriesOwn.Length/(float)PackManager.map.countries.Length;
						score = AIHelper.ScoreItems(playerThreat,50f,mensWeAlreadyHave,20f,playerComp,15f);
						requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.takeover,country,enemy.player.countriesOwn,unitsRequiredEnemy,score,"Defeat '"+ enemy.player.name+"'",debugMessage));					
					}
				}
			}
			
			// Attempted only if the units here plus every unit to deploy reach the minimum needed
			// for the continent's enemy countries.
			if(targets.Length>0&&enemies.Length>0&&(country.units+_player.Units)>=neededToConquerContinent)
			{
				AIPath[] paths = AIPathFinding.Search(AIPathFinding.eMode.cross,country,targets);
				if(paths.Length>0)
				{
					float unitsRequired = AIPathFinding.GetUnitsAttackMove(_player,paths[0].path.ToArray());
					float mensWeAlreadyHave = Mathf.Clamp01(country.units/unitsRequired);
					float playerComp = 1f-enemyPlayers.Count/(GameManager.players.Length-1f);
					float contPoints = targets.Length/(float)PackManager.map.countries.Length;
					score = AIHelper.ScoreItems(contPoints,40f,mensWeAlreadyHave,20f,playerComp,15f);
					requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.takeover,country,targets,unitsRequired,score,"Take Over: "+country.continent.name,debugMessage));
				}
			}
			
			// See if there's a continent with 
			List<Country> weakContinents = new List<Country>();
			foreach(Country other in country.Enemies)
			{
				int continentCount = 0;
				foreach(Country other2 in other.continent.countries)
				{
					if(other2.player==other.player)
					{
						continentCount++;	
					}
				}
				// True when this neighbour's owner holds every country of the neighbour's
				// continent.
				if(continentCount>=other.continent.countries.Length)
				{
					weakContinents.Add (other);
				}
			}
			if(weakContinents.Count>0)
			{
				weakContinents = weakContinents.OrderBy(o=>o.units).ToList();
				
				score = 1f;
				// Aims at the weakest such neighbour and asks for ceil(units × 1.3) + 1; for
				// example 5 units gives 7 + 1 = 8.
				requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen,country,new Country[]{weakContinents.First()},Mathf.Ceil(weakContinents.First().units*1.3f)+1f,score,"Steal Connti bonus",debugMessage));
			}
			
			
			// Counts links that are not in Enemies; the strengthen request below is added only
			// when there is at least one such link, weighted by its share of all links.
			float enemiesAround = country.links.Count-country.Enemies.Length; // check if at the end of the continent
			if(enemiesAround>0) // We are at an exposed country, protect this country with hard labor
			{
				float percentage = enemiesAround/country.links.Count;
				score = AIHelper.ScoreItems(enemyStrength,5f,continentOwnership,20f,borderWeakness,15f,percentage,15f);
				// ie. reinforce our weakest protection
				float strongestEnemy = 0f;
				foreach(Country enemy in country.Enemies)
				{
					strongestEnemy = Mathf.Max(enemy.units,strongestEnemy);
				}
			
				// Asks for ceil(strongest adjacent enemy × 1.3) + 1 units, against all of this
				// country's enemies.
				requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen,country,country.Enemies,Mathf.Ceil(strongestEnemy*1.3f)+1f,score,"Strengthen border",debugMessage));			
			}
		}
	}
}
