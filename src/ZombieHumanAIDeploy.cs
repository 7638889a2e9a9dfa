/*
 * Runs one step of the AI's deploy phase as a coroutine and plans where the units in hand should
 * go. ExecuteAction may trade cards (forced at five or more, optional at three or four) and
 * refreshes the objective. When units in hand still equal unitsInitial, it builds a plan with
 * GetSetup, which gathers scored requests from AddDeployRequests, spends units on them and stores
 * the result in _deployRequests. The amount and the country are then chosen through the helper's
 * GetChoice, with GetUnitsAmount and GetCountry as scorers; while the plan is non-empty, both
 * score only its head, which is removed after each deploy. Every exit from a step calls
 * NextAction.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A generic AI to get the basic rules setup, individual choises are made in other classes
/// Scoring system is based on a weighted range of 0 -> 1
/// </summary>
public class ZombieHumanAIDeploy : AIDeploy {	
	public ZombieHumanAIDeploy(Player player)  : base(player){ }	

	/// <summary>
	/// Each call performs at most one deploy before handing control back through NextAction. A
	/// trade, or units in hand, that leave a current objective end the call without deploying.
	/// </summary>
	public override IEnumerator ExecuteAction()
	{
        _player.currentAI.objectives.TryNewObjective();

        // attempt to trade in some cards
        if (_player.cards.Count > 0)
        {
            GameManager.game.cards.ResetTradedCardsBonusTroopCounter();
            
            // Five or more cards force a trade with no scoring. Three or four cards ask GetChoice,
            // with cards.GetTradeCards scoring the options true and false.
            if (_player.cards.Count >= 5)
            {
                if (_player.currentAI.isStillActive)
                {
                    // TradeCards receives the set from GetBestCardMatch. A false return skips the
                    // rest of this block, and the step carries on to deployment.
                    if (GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
                    {
                        Debug.Log("Ai: forced to trade in cards, now has " + _player.cards.Count + " cards");
                        GameManager.game.cards.RPCIfGotBonusTroops();
                        _player.currentAI.objectives.TryNewObjective(); // trying new objective cause we now have more troops

                        // A trade that leaves a current objective ends the step here. With no
                        // objective, the step falls through to deploying.
                        if (_player.currentAI.objectives.current != null)
                        {
                            _player.currentAI.NextAction();
                            yield break;
                        }
                    }
                }
            }
            else if (_player.cards.Count >= 3)
            {
                // Only a true result leads to a trade; false goes straight to deployment.
                bool doTrade = _player.currentAI.helper.GetChoice("Should we trade cards", _player.currentAI.cards.GetTradeCards, true, false);

                if (doTrade)
                {
                    if (_player.currentAI.isStillActive)
                    {
                        if (GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
                        {
                            Debug.Log("Ai: traded cards and got new troops");
                            GameManager.game.cards.RPCIfGotBonusTroops();
                            _player.currentAI.objectives.TryNewObjective();	// trying new objective cause we now have more troops

                            if(_player.currentAI.objectives.current != null)
                            {
                                _player.currentAI.NextAction();
                                yield break;
                            }
                        }
                    }
                }
            }
        }

        // we still have units in hand
        if (_player.Units > 0)
        {
            if (_player.Units > 0)		// trying new objective cause we may have fewer troops in hand than when we last calculated
            {
                _player.currentAI.objectives.TryNewObjective();

                if (_player.currentAI.objectives.current != null)
                {
                    _player.currentAI.NextAction(); // go on to attack phase
                    yield break;
                }
            }

            // The plan is rebuilt only while units in hand equal unitsInitial, that is, before any
            // unit of this phase has been placed. Later steps keep consuming the same plan.
            if(_player.Units > 0 && _player.unitsInitial == _player.Units)	// the very first placement of units
            {
                _deployRequests = GetSetup();
            }             
             // ---- apply actions to all units dependent on what we wanna do

            int amount = _player.currentAI.helper.GetChoice("How many units should we deploy", GetUnitsAmount, _player.currentAI.helper.GetIterativeArray(1, _player.Units));
            // The chosen amount is passed in args, so GetCountry can add it to each candidate's
            // units. While _deployRequests is non-empty, both choices score 1 only for the head's
            // spend and the head's start country.
            Country country = _player.currentAI.helper.GetChoice("Which country should we deploy to", new object[] { amount }, GetCountry, _player.currentAI.helper.GetCountries(_player));

            // A null choice falls back to the first owned country. With no owned countries, the
            // else branch below only logs.
            if (country == null)
                if (_player.countriesOwn.Length > 0)
                    country = _player.countriesOwn[0];

            // _lastCountries gets each chosen country once, whether or not the deploy then
            // happens.
            if (country != null)
            {
                // action item, logging and display
                if (!_lastCountries.Contains(country))
                    _lastCountries.Add(country);

                // action display
                UIManager.game.action.TriggerLabel(true, country.position, "+" + amount, _player.color);
                UIManager.game.action.TriggerSelection(true, new Country[] { country });

                // get a random delay before we release the AI choice
                yield return new WaitForSeconds(_player.currentAI.time.GetBeforeActionTime());

                // action
                if(_player.currentAI.isStillActive)
                {
                    // The deploy and the removal of the plan head both need the AI to be still
                    // active. Removing the head makes the next step's scorers follow the next
                    // request in the plan.
                    GameManager.game.Deploy(country, amount);

                    if (_deployRequests.Count > 0)
                        _deployRequests.RemoveAt(0);
                }

                _player.currentAI.NextAction();
                yield break;
            }
            else
            {
                // Reached only when no country was chosen and none is owned; the objective's path
                // is printed for debugging.
                if (_player.currentAI.objectives.current != null)
                {
                    Debug.Log("Oops we have to deploy but we couldn't find the next path Item ");
                    AIPathFinding.DebugCountryNames(_player.currentAI.objectives.current.path);
                }
            }
        }

        // no action required in this phase, cause we dont own any units to deploy
        yield return new WaitForSeconds(_player.currentAI.time.GetNextPhaseTime());

        // After the phase wait, the game advances only if the AI is still active, while NextAction
        // runs either way.
        if(_player.currentAI.isStillActive)
            GameManager.game.Next(false);

        _player.currentAI.NextAction();
	}

    /// <summary>
    /// Class 'n split up units
    /// </summary>
    /// <returns></returns>
    protected override List<AIDeployRequest> GetSetup()
    {
        // STEP I
        // Scan all coutnries and buckets MAX:5 [Strengthen|Take Over|Defend|Attack]
        Debug.Log("________AI " + "<color=#bfff37>Split up initial units of " + _player.Units + "x</color> to " + _player.countriesOwn.Length + "x countries _________" + (_player.currentAI.objectives.current!= null? "Objective":"No Objective"));

        // Builds the deploy plan in three stages: gather and rank requests, spend units greedily
        // on them, then spread the leftovers over strengthen buckets merged by start country. The
        // result holds only requests with spend > 0, in ranked order.
        Country[] countries = _player.currentAI.helper.GetCountries(_player);

        // requestsStrengthen collects the buckets for leftover units: strengthen requests that
        // were funded or that were skipped only for lack of units.
        List<AIDeployRequest> requests = new List<AIDeployRequest>();
        List<AIDeployRequest> requestsStrengthen = new List<AIDeployRequest>();

        // AddDeployRequests appends zero or more requests per country.
        foreach (Country country in countries)
            AddDeployRequests(country, requests);

        // sort the requests by score
        requests = requests.OrderByDescending(o => o.Sort).ToList();

        // STEP II
        // Spend units to countries and listen to common sense
        // prio flow: filled attack -> take over -> strentghen -> defend

        List<Country> countriesTargetsCovered = new List<Country>();
        // countriesStartCovered lets each start country be funded by at most one request.
        // countriesTargetsCovered records the targets already claimed by funded requests.
        List<Country> countriesStartCovered = new List<Country>();

        // Requests are visited in descending Sort order, so higher-ranked ones claim units, start
        // countries and targets first.
        int unitsToSpend = _player.Units;
        foreach (AIDeployRequest request in requests)
        {
            // The cost is the required units rounded up, minus the units already on the start
            // country, and is never negative. Example: unitsRequired 7.2 with 3 units present
            // gives 8 - 3 = 5. A country already holding 10 units costs 0 but still claims its
            // start country and targets.
            int unitsToUse = Mathf.Max(0, Mathf.CeilToInt(request.unitsRequired) - request.countryStart.units);

            // message and messageColored only build debug text; no allocation decision reads them.
            string[] message = new string[] { ((int)request.group).ToString(), AIDebug.CapLength(AIDebug.FormatP(request.score), 5), "req.: " + AIDebug.CapLength(Mathf.CeilToInt(request.unitsRequired).ToString(), 2) + " (<color=#ff4e25>" + AIDebug.CapLength(unitsToUse.ToString(), 2) + "</color>/" + AIDebug.CapLength(request.countryStart.units.ToString(), 2) + ")\t", AIDebug.CapLength(request.debugQuestion + "?", 28), AIDebug.CapLength(request.countryStart.name, 16), request.debugMessage };
            string messageStrikeThrough = string.Empty;
            string messageColored = ", [<color=#4b9040>" + message[0] + "</color>.], <color=#f43fff>" + message[1] + "</color> " + message[2] + ", <color=#0ffff1>" + message[3] + "</color>, <color=#2f87ff>" + message[4] + "</color>\t" + message[5];

            // Skip rules, checked in order: the start country is already funded, every target is
            // already claimed (counted by GetDeployCountCountriesCovered), or the cost is above
            // the remaining units.
            if (countriesStartCovered.Contains(request.countryStart))
            {
                messageStrikeThrough = AIDebug.CapLength("Already covered", 16) + messageColored;
            }
            else if (GetDeployCountCountriesCovered(request, countriesTargetsCovered) >= request.countryTargets.Length)
            {
                messageStrikeThrough = AIDebug.CapLength("All Trgt Covered", 16) + messageColored;
            }		
            else if (unitsToUse > unitsToSpend)
            {
                messageStrikeThrough = AIDebug.CapLength("Not enough units [" + unitsToSpend + "]", 16) + messageColored;

                // A strengthen request that cannot be afforded still becomes a bucket for
                // leftovers.
                if (request.group == AIDeployRequest.eGroup.strengthen)
                    requestsStrengthen.Add(request);
            }
            else
            {
                // spend those units  
                messageStrikeThrough = "<color=#ffa200>" + AIDebug.CapLength("Deploy " + unitsToUse, 16) + "</color>" + messageColored;

                if (!countriesStartCovered.Contains(request.countryStart)) countriesStartCovered.Add(request.countryStart);

                // Each target is claimed once, so later requests whose targets are all claimed get
                // skipped.
                foreach (Country c in request.countryTargets)
                {
                    if (!countriesTargetsCovered.Contains(c)) countriesTargetsCovered.Add(c);
                }

                request.spend += unitsToUse;
                unitsToSpend -= unitsToUse;

                if (request.group == AIDeployRequest.eGroup.strengthen)
                    requestsStrengthen.Add(request);
            }
        }

        // Guarantees at least one bucket. It uses the top-ranked request or, with no requests at
        // all, a new strengthen request on the first owned country that asks for all remaining
        // units.
        if (requestsStrengthen.Count == 0)
        {
            if (requests.Count > 0)
                requestsStrengthen.Add(requests[0]);
            else
                requestsStrengthen.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen, _player.countriesOwn[0], new Country[0], unitsToSpend, 1, string.Empty, string.Empty));
        }

        Debug.Log("Units left to spend: " + unitsToSpend + ", buckets: " + requestsStrengthen.Count);

        // split up al remaining units on buckets
        int unitsLeftPerBucket = Mathf.Max( 1, Mathf.RoundToInt(unitsToSpend/ (float)requestsStrengthen.Count) );
        for(int i = 0; i < requestsStrengthen.Count; i++)
        {
            // Later buckets take whatever remains and get nothing once it reaches 0.
            int unitsRemain = (unitsToSpend >= unitsLeftPerBucket ? unitsLeftPerBucket : unitsToSpend);

            if (unitsRemain > 0)
            {
                Debug.Log("  +-- Remain: Spend <color=#4b9040>+" + unitsRemain + "x</color> of Remain: " + unitsToSpend + " to " + requestsStrengthen[i].countryStart.name);
                requestsStrengthen[i].spend += unitsRemain;
                unitsToSpend -= unitsRemain;
            }
        }

        // find matching countries and compress requests as much as possible
        Dictionary<Country, AIDeployRequest> countriesCompressed = new Dictionary<Country, AIDeployRequest>();

        // Buckets sharing a start country are merged: the first one seen keeps the summed spend
        // and later ones are set to 0, so the filter below drops them.
        foreach (AIDeployRequest r in requestsStrengthen)
        {
            if(!countriesCompressed.ContainsKey(r.countryStart))
            {
                countriesCompressed.Add(r.countryStart, r);
            }
            else
            {
                AIDeployRequest existing = countriesCompressed[r.countryStart];
                existing.spend += r.spend;
                r.spend = 0;
            }
        }

         // DEBUG: show plan
         foreach(AIDeployRequest request in requests)
         {
             if(request.spend > 0)
             {
                 Debug.Log("...Spend: " + request.spend + "x @" + request.countryStart);
             }
         }


        // cap to placeable list of actions
        List<AIDeployRequest> requestsFiltered = new List<AIDeployRequest>();
        // The ranked order from the sort is kept, so ExecuteAction deploys to higher-ranked
        // requests first.
        foreach(AIDeployRequest r in requests)
            if(r.spend > 0)
                requestsFiltered.Add(r);

        return requestsFiltered;
    }

    /// <summary>
    /// Scores one candidate country for deployment; args[0] is the amount already chosen. An active
    /// plan or a valid objective reduces the score to 1 for the matching country and 0 for all
    /// others. Otherwise the score is a focus-dependent weighted sum, and an unknown focus gets a
    /// random value.
    /// </summary>
    protected override AIParam<Country> GetCountry(Country country, params object[] args)
    {
        // remaining deploy requests
        if(_deployRequests.Count > 0)
            return new AIParam<Country>(country, country == _deployRequests[0].countryStart? 1:0, _deployRequests[0].debugQuestion + ", " + _deployRequests[0].debugMessage);

        // the country we already have an objective we lonly deploy there
        if (_player.currentAI.objectives.HasValidObjective())
        {
            bool isDeployCountry = (_player.currentAI.objectives.current.countryStart == country);
            return new AIParam<Country> (country, isDeployCountry? 1 : 0, "We have a mission, start with " + _player.currentAI.objectives.current.countryStart.name );   
        }

        Player targetPlayer = _player.currentAI.helper.GetContinentStrongestPlayer(country.continent);
        int unitsBonus = (int)args[0];

        // Units after this deploy, minus 1. Example: 4 units and an amount of 3 give 6. The value
        // is passed as unitsAttack to both goal scorers.
        int units = country.units + unitsBonus - 1;

        // how likely will the enemy follow us?
        float threatEnemies = _player.currentAI.helper.GetEnemyStrength(country);

        // what's my chance of defeating the other neighbor?
        float chanceDefeat = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);

        // i dont do anything with this, cause its not worth it
        float deployed = 0;

        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        // Fixed at 1 when the continent's strongest player is an AI; otherwise it is 1 minus that
        // player's ownership of the continent.
        float continentOwnershipBot = (targetPlayer.isAi? 1f :  1f - _player.currentAI.helper.GetContinentOwnership(country.continent, targetPlayer));
        float borderDemand = _player.currentAI.helper.GetBorderWeakness(country);

        // Both goal scores appear only in the aggressive weighting.
        float cardBonus = _player.currentAI.goals.GetCardsSuperiorGoal(units, country, country.Enemies); // we should focus on trading cards

        float contientBonusCurrent  = _player.currentAI.goals.GetContinentSuperiorGoal(units, country, country.Enemies);

        string message = string.Empty;
        AIDebug.DebugFormat(ref message, "superCards", cardBonus, cardBonus > 0.5f);
        AIDebug.DebugFormat(ref message, "superConti", contientBonusCurrent, contientBonusCurrent > 0.5f);
        AIDebug.DebugFormat(ref message, "enemyStr", threatEnemies, threatEnemies > 0.5f);
        AIDebug.DebugFormat(ref message, "borderWeak", borderDemand, borderDemand > 0.5f);
        AIDebug.DebugFormat(ref message, "battleDefeat", chanceDefeat);
        AIDebug.DebugFormat(ref message, "delpoyed", deployed);
        AIDebug.DebugFormat(ref message, "continent_own", continentOwnership, continentOwnership >= 0.75f);
        AIDebug.DebugFormat(ref message, "continent_botOwn", continentOwnershipBot);

        // Aggressive weights the card and continent goals most, at 50 each, above border weakness,
        // threat, defeat chance and ownership.
        if (_player.currentAI.focus == AI.Focus.agressive)
            return new AIParam<Country> (country, 
                (50 * cardBonus) + (50 * contientBonusCurrent) + (20 * borderDemand) + (20 * threatEnemies) + (10 * chanceDefeat) + (10 * continentOwnership) + (5 * deployed),
                message);
        
        // Continents and defensive share one weighting built from border weakness, enemy strength
        // and ownership only.
        if (_player.currentAI.focus == AI.Focus.continents ||_player.currentAI.focus == AI.Focus.defensive)
            return new AIParam<Country>( country, 
                (20 * borderDemand) + (20 * threatEnemies) + (7 * continentOwnership) + (5 * deployed), 
                message);
        
        // Player-friendly multiplies the defeat chance by continentOwnershipBot, so both of those
        // terms add nothing on a continent a non-AI player fully holds.
        if(_player.currentAI.focus == AI.Focus.playerFriendly)
            return new AIParam<Country>( country, 
                (10 * continentOwnershipBot) + (10 * (chanceDefeat * continentOwnershipBot)) + (10 * borderDemand) + (5 * deployed),
                message);
        

        // Any other focus scores each country at random.
        return new AIParam<Country> (country, UnityEngine.Random.value);
    }

    /// <summary>
    /// Scores one candidate amount. The rules are checked in order, and the first that applies
    /// decides the score.
    /// </summary>
    protected override AIParam<int> GetUnitsAmount(int amount, params object[] args)
    {
        // STEP III: Listen to common
        //    Occurance placing of real action places

        //  if we still have moves left, we spend those first (cause we'll get 0 at the end anyways)
        if(_deployRequests.Count > 0)
            return new AIParam<int>(amount, amount == _deployRequests[0].spend? 1 : 0, "DS: " + _deployRequests[0].spend +", " + _deployRequests[0].debugMessage + ", " + _deployRequests[0].debugMessage);

        // With one unit left, the only candidate, amount 1, scores 1.
        if(amount == 1 && _player.Units == 1)
            return new AIParam<int>(amount, 1);

        // A valid objective puts the whole hand on one country: only amount == Units scores 1.
        if (_player.currentAI.objectives.HasValidObjective())
        {
            bool placeAll = amount == _player.Units;
            return new AIParam<int>(amount, placeAll? 1 :0, "We have a mission, place maximum units of " + _player.Units);
        }

        // With 3 or fewer owned countries, the score measures closeness to an even split. Example:
        // 9 units over 3 countries gives an ideal of 3, scored by GetScoreTowardsIdeal.
        if (_player.countriesOwn.Length <= 3)
        {
            float ideal = (float)_player.Units / _player.countriesOwn.Length;
            float close = _player.currentAI.helper.GetScoreTowardsIdeal(amount, ideal);
            return new AIParam<int>(amount, close, "Close to ideal of " + ideal);
        }
        else if (_player.currentAI.focus == AI.Focus.agressive) //agressive sets units to highest
        {
            // Grows linearly with the amount, so the full hand scores 1.
            return new AIParam<int>(amount, amount / (float)_player.Units);
        }
        else if (_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive) // continents and defensiv values the middleground or low values
        {
            // Peaks at half the hand and falls to 0 at the full hand. Example with 10 units:
            // amount 5 scores 1, amount 2 gives 1 - 0.3/0.5 = 0.4, and amount 10 scores 0.
            float zeroToOne = amount / (float)_player.Units;
            float inverse = 1f - Mathf.Abs(zeroToOne - 0.5f) / 0.5f;
            return new AIParam<int>(amount, inverse);
        }
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // Favours small amounts; the full hand scores 0.
            return new AIParam<int>(amount, 1f - (amount / (float)_player.Units));
        }

        return new AIParam<int>(amount, UnityEngine.Random.value);
    }

    /// <summary>
    /// Appends candidate requests for one country. When the objective attacks from here, that
    /// request is added alone. Otherwise it can add a takeover per adjacent enemy player, a
    /// continent takeover when affordable, a continent-bonus steal and a border strengthen request.
    /// </summary>
    protected override void AddDeployRequests(Country country, List<AIDeployRequest> requests)
    {
        Country[] enemiesContinent = country.EnemiesContinent;
        Country[] enemies = country.Enemies;

        // A country with no enemy neighbours contributes nothing.
        if (enemies.Length == 0) return;

        // something to work on
        if (_player.currentAI.objectives.HasValidObjective() && _player.currentAI.objectives.current.GetAttackStartFrom() == country)
        {
            // The objective request uses the objective's path as targets and its
            // unitsAttackRequired, with score 1. It suppresses every other request for this
            // country.
            requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.objective, country, _player.currentAI.objectives.current.path, _player.currentAI.objectives.current.unitsAttackRequired, 1, "Objective Take " + _player.currentAI.objectives.current.countryTargets.Length, string.Empty));
            return;
        }

        // The distinct owners of enemy neighbours; their count feeds val2 below.
        List<Player> enemyPlayers = new List<Player>();

        foreach (Country c in enemies)
        {
            if (!enemyPlayers.Contains(c.player))
                enemyPlayers.Add(c.player);
        }

        float attackNeedsCont = _player.currentAI.helper.GetConquerMinUnitsRequired(enemiesContinent);
        float enemyStrt = _player.currentAI.helper.GetEnemyStrength(country);
        float contientMine = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float borderWeak = _player.currentAI.helper.GetBorderWeakness(country);

        string debugMessage = string.Empty;
        AIDebug.DebugFormat(ref debugMessage, "enmyCont", enemiesContinent.Length);
        AIDebug.DebugFormat(ref debugMessage, "enmyLink", enemies.Length);
        AIDebug.DebugFormat(ref debugMessage, "attackNeedCont", Mathf.RoundToInt(attackNeedsCont));
        AIDebug.DebugFormat(ref debugMessage, "enmyStr", enemyStrt, enemyStrt >= 0.6f);
        AIDebug.DebugFormat(ref debugMessage, "contMine", contientMine);
        AIDebug.DebugFormat(ref debugMessage, "borderWeak", borderWeak, borderWeak >= 0.6f);

        float scoreCombined = 0;

        if (country.Enemies.Length > 0)
        {
            // take over player
            List<Player> killedPlayers = new List<Player>();

            // killedPlayers removes duplicate owners, so each adjacent enemy player yields at most
            // one takeover request from this country.
            foreach (Country c in country.Enemies)
            {
                if (!killedPlayers.Contains(c.player))
                {
                    killedPlayers.Add(c.player);

                    // Only the first path returned by the search is costed.
                    AIPath[] pathsConnti = AIPathFinding.Search(AIPathFinding.eMode.cross, country, c.player.countriesOwn);

                    if (pathsConnti.Length > 0)
                    {
                        float unitsRequired1 = AIPathFinding.GetUnitsAttackMove(_player, pathsConnti[0].path.ToArray());
                        // val1 is the share of the required units the country already holds,
                        // capped at 1. val2 grows as fewer enemy players border the country: with
                        // 4 players and 1 bordering enemy it is 1 - 1/3 = 0.67. val3 is that
                        // player's share of all map countries.
                        float val1 = Mathf.Clamp01(country.units / unitsRequired1);
                        float val2 = 1f - (enemyPlayers.Count / (GameManager.players.Length - 1f)); // cash in on finishing a second player
                        float val3 = (float)(c.player.countriesOwn.Length) / (float)PackManager.map.countries.Length;
                        scoreCombined = AIHelper.ScoreItems(val3,50, val1, 20, val2,15 );
                        requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.takeover, country, c.player.countriesOwn, unitsRequired1, scoreCombined, "Defeat '" + c.player.name + "'", debugMessage));
                    }
                }
            }

            // A continent takeover is considered only if the country's units plus the whole hand
            // reach GetConquerMinUnitsRequired for the continent's enemy countries.
            if (enemiesContinent.Length > 0 && enemies.Length > 0 && country.units + _player.Units >= attackNeedsCont)
            {
                AIPath[] pathsConnti = AIPathFinding.Search(AIPathFinding.eMode.cross, country, enemiesContinent);

                if (pathsConnti.Length > 0)
                {
                    float unitsRequired1 = AIPathFinding.GetUnitsAttackMove(_player, pathsConnti[0].path.ToArray());

                    float val1 = Mathf.Clamp01(country.units / unitsRequired1);
                    float val2 = 1f - (enemyPlayers.Count / (GameManager.players.Length - 1f)); // cash in on finishing a second player
                    float val3 = (float)(enemiesContinent.Length) / (float)PackManager.map.countries.Length; // this is my big plan, cash in on the continent bonus
                    // Uses the same factors as a player takeover, but the map-share term weighs 40
                    // instead of 50.
                    scoreCombined = AIHelper.ScoreItems(val3,40, val1, 20, val2, 15);
                    requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.takeover, country, enemiesContinent, unitsRequired1, scoreCombined, "Take Over: " + country.continent.name, debugMessage));
                }
            }
            
            // protect continent next to Connti bonus
            List<Country> enemiesKillConnti = new List<Country>();
                
            // Collects enemy neighbours whose owner holds every country of that neighbour's
            // continent.
            foreach (Country enemie in country.Enemies)
            {
                int countriesOwn = 0;
                foreach(Country conntinentCountry in enemie.continent.countries)
                    if(conntinentCountry.player == enemie.player)
                     countriesOwn++;

                if(countriesOwn >= enemie.continent.countries.Length)
                    enemiesKillConnti.Add(enemie);
            }

            if (enemiesKillConnti.Count > 0)
            {
                // The weakest such neighbour is targeted, needing ceil(units * 1.3) + 1 units.
                // Example: 4 units give ceil(5.2) + 1 = 7. The request's score is fixed at 1.
                enemiesKillConnti = enemiesKillConnti.OrderBy(o => o.units).ToList();

                scoreCombined = 1;
                requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen, country, new Country[] { enemiesKillConnti.First() }, Mathf.Ceil( enemiesKillConnti.First().units * 1.3f) + 1, scoreCombined, "Steal Connti bonus", debugMessage));
            }

            // strengthen the border
            {
                // Only a country with more links than enemy neighbours gets a border request.
                float linksFree = country.links.Count - country.Enemies.Length;

                if (linksFree > 0)
                {
                    // The share of links that are not enemies. Example: 4 links with 1 enemy give
                    // 0.75.
                    float linkFreeToOccuiped = linksFree/ (float)country.links.Count;
                    scoreCombined = AIHelper.ScoreItems(enemyStrt, 5, contientMine, 20, borderWeak, 15, linkFreeToOccuiped, 15);

                    float highestEnemies = 0;
                    foreach(Country e in country.Enemies)
                    {
                        highestEnemies = Mathf.Max(e.units,highestEnemies);
                    }

                    // The required units follow the strongest enemy neighbour, with the same 1.3x
                    // + 1 margin.
                    requests.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen, country, country.Enemies, Mathf.Ceil( highestEnemies * 1.3f) + 1, scoreCombined, "Strengthen border", debugMessage));
                }
            }
        }
    }
}
