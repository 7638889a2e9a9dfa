/*
 * Runs one step of the deploy phase for this AI as a Unity coroutine. Each step first refreshes
 * the objective and may trade cards: at five or more cards the trade is forced, and at three or
 * four it is a scored choice. If units remain, the step picks an amount and a country through the
 * scoring callbacks GetUnitsAmount and GetCountry, places them, and ends. With no units left it
 * advances the game to the next phase. On the first step of a turn, GetSetup turns the candidate
 * requests from AddDeployRequests into a spending plan stored in _deployRequests, which the
 * scoring callbacks then follow one request per step.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class ZombieAIDeploy : AIDeploy
{
    public ZombieAIDeploy(Player player) : base(player) { }

    public override IEnumerator ExecuteAction()
    {
        // The objective is refreshed before anything else, because the card and deploy branches
        // below both check objectives.current.
        _player.currentAI.objectives.TryNewObjective();

        //Trade cards
        if (_player.cards.Count > 0)
        {
            // The bonus counter is cleared before any trade, so RPCIfGotBonusTroops only sees
            // troops from a trade made in this step.
            GameManager.game.cards.ResetTradedCardsBonusTroopCounter();
            // At five or more cards the trade is not put to a scored choice; the best match is
            // traded directly.
            if (_player.cards.Count >= 5)
            {
                // The AI may have been stopped while the coroutine was pending, so game state is
                // only changed while it is still active.
                if (_player.currentAI.isStillActive)
                {
                    // TradeCards reports whether the trade went through. Only a successful trade
                    // leads to the bonus and objective handling below.
                    if (GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
                    {
                        Debug.Log("Ai: forced to trade in cards, now has " + _player.cards.Count + " cards");
                        GameManager.game.cards.RPCIfGotBonusTroops();
                        // Bonus troops can make a new objective reachable. If one is current, the
                        // step ends here and NextAction starts the following step with it in
                        // place.
                        _player.currentAI.objectives.TryNewObjective();
                        if (_player.currentAI.objectives.current != null)
                        {
                            _player.currentAI.NextAction();
                            yield break;
                        }
                    }
                }
            }
            else if(_player.cards.Count >= 3)
            {
                // With three or four cards, GetTradeCards scores the options true and false, and
                // the helper returns the chosen one.
                bool doTrade = _player.currentAI.helper.GetChoice<bool>("Should we trade cards", _player.currentAI.cards.GetTradeCards, true, false);
                if (doTrade)
                {
                    if (_player.currentAI.isStillActive)
                    {
                        if (GameManager.game.cards.TradeCards(GameManager.game.cards.GetBestCardMatch(_player)))
                        {
                            Debug.Log("Ai: traded cards and got new troops");
                            GameManager.game.cards.RPCIfGotBonusTroops();

                            _player.currentAI.objectives.TryNewObjective();
                            if (_player.currentAI.objectives.current != null)
                            {
                                _player.currentAI.NextAction();
                                yield break;
                            }
                        }
                    }
                }
            }
        }

        if (_player.Units > 0)
        {
            if (_player.Units > 0)
            {
                // While an objective is current, this step ends without deploying and hands over
                // to NextAction.
                _player.currentAI.objectives.TryNewObjective();
                if (_player.currentAI.objectives.current != null)
                {
                    _player.currentAI.NextAction();
                    yield break;
                }
            }

            //Deploy to new country
            if (_player.Units > 0 && _player.unitsInitial == _player.Units)
            {
                _deployRequests = GetSetup();
            }

            // GetUnitsAmount scores each candidate amount from the array built between 1 and
            // Units.
            int amount = _player.currentAI.helper.GetChoice<int>("How many units should we deploy", GetUnitsAmount, _player.currentAI.helper.GetIterativeArray(1, _player.Units));
            // The chosen amount is passed as an argument so GetCountry can read it as args[0] when
            // it estimates the country's strength after deploying.
            Country country = _player.currentAI.helper.GetChoice<Country>("Which country should we deploy to", new object[] { amount }, GetCountry, _player.currentAI.helper.GetCountries(_player));

            // If no country was chosen, the first owned country takes the units, so units are not
            // left unplaced while the player owns land.
            if (country == null && _player.countriesOwn.Length > 0)
            {
                country = _player.countriesOwn[0];
            }

            if (country != null)
            {
                // Each deployed-to country is recorded once in _lastCountries; repeated deploys to
                // it add no duplicates.
                if (!_lastCountries.Contains(country))
                {
                    _lastCountries.Add(country);
                }

                // The "+amount" label and the selection are shown before the wait, so they stay
                // visible during the delay before the units appear.
                UIManager.game.action.TriggerLabel(true, country.position, "+" + amount, _player.color);
                UIManager.game.action.TriggerSelection(true, new Country[] { country });

                yield return new WaitForSeconds(_player.currentAI.time.GetBeforeActionTime());
                // The AI is checked again after the wait, since it may have been stopped during
                // it.
                if (_player.currentAI.isStillActive)
                {
                    GameManager.game.Deploy(country, amount);
                    // Removing the plan head makes the next step's GetUnitsAmount and GetCountry
                    // follow the next request.
                    if (_deployRequests.Count > 0)
                        _deployRequests.RemoveAt(0);
                }
                _player.currentAI.NextAction();
                yield break;
            }
            else if (_player.currentAI.objectives.current != null)
            {
                Debug.Log("Oops we have to deploy but we couldn't find the next path Item ");
                AIPathFinding.DebugCountryNames(_player.currentAI.objectives.current.path);
            }    
        }
        // This point is reached when no units remain or no country could be found. After the phase
        // delay, Next(false) moves the game on.
        yield return new WaitForSeconds(_player.currentAI.time.GetNextPhaseTime());
        if (_player.currentAI.isStillActive)
        {
            GameManager.game.Next(false);
        }
        _player.currentAI.NextAction();
        yield break;
    }

    /// <summary>
    /// Builds the turn's deploy plan, ordered by priority, with each request's spend set. Requests
    /// are sorted by Sort, most important first. Each one is then funded in full in that order
    /// while units last. Units still left over are split evenly among the strengthen requests, with
    /// same-country requests merged.
    /// </summary>
    protected override List<AIDeployRequest> GetSetup()
    {
        Debug.Log("________AI <color=#bfff37>Split up initial units of " + _player.Units + "x</color> to " + _player.countriesOwn.Length + "x countries _________" + (_player.currentAI.objectives.current != null ? "Objective" : "No Objective"));

        Country[] countries = _player.currentAI.helper.GetCountries(_player);
        List<AIDeployRequest> requests = new List<AIDeployRequest>();
        List<AIDeployRequest> remaining = new List<AIDeployRequest>();

        //Add requests
        foreach (Country c in countries)
        {
            AddDeployRequests(c, requests);
        }

        //Sort
        requests = requests.OrderByDescending(o => o.Sort).ToList();

        //Count up effect of requests
        List<Country> countriesCovered = new List<Country>();
        List<Country> countriesAssigned = new List<Country>();
        int unitsLeft = _player.Units;
        foreach (AIDeployRequest request in requests)
        {
            //Not enough units to do anything here
            int countryStartNeeded = Mathf.Max(0, Mathf.CeilToInt(request.unitsRequired) - request.countryStart.units);
            // These strings only feed the colour-coded debug log line; they do not affect the
            // plan.
            string[] debugTexts = new string[] { ((int)request.group).ToString(), AIDebug.CapLength(AIDebug.FormatP(request.score), 5), "req.: " + AIDebug.CapLength(Mathf.CeilToInt(request.unitsRequired).ToString(), 2) + " (<color=#ff4e25>" + AIDebug.CapLength(countryStartNeeded.ToString(), 2) + "</color>/" + AIDebug.CapLength(request.countryStart.units.ToString(), 2) + ")\t", AIDebug.CapLength(request.debugQuestion + "?", 28), AIDebug.CapLength(request.countryStart.name, 16), request.debugMessage};
            string logColorCode = "";
            string logText = ", [<color=#4b9040>" + debugTexts[0] + "</color>.], <color=#f43fff>" + debugTexts[1] + "</color> " + debugTexts[2] + ", <color=#0ffff1>" + debugTexts[3] + "</color>, <color=#2f87ff>" + debugTexts[4] + "</color>\t" + debugTexts[5];

            //Already deployed
            if (countriesAssigned.Contains(request.countryStart))
            {
                logColorCode = AIDebug.CapLength("Already covered", 16) + logText;
            }

            //All targets covered already
            else if (GetDeployCountCountriesCovered(request, countriesCovered) >= request.countryTargets.Length)
            {
                logColorCode = AIDebug.CapLength("All Trgt Covered", 16) + logText;
            }

            //Not enough units
            else if (countryStartNeeded > unitsLeft)
            {
                logColorCode = AIDebug.CapLength("Not enough units [" + unitsLeft + "]", 16) + logText;
                if (request.group == AIDeployRequest.eGroup.strengthen)
                {
                    remaining.Add(request);
                }
            }
            //Assign Units
            else
            {
                logColorCode = "<color=#ffa200>" + AIDebug.CapLength("Deploy " + countryStartNeeded, 16) + "</color>" + logText;
                if (!countriesAssigned.Contains(request.countryStart))
                {
                    countriesAssigned.Add(request.countryStart);
                }
                foreach (Country country in request.countryTargets)
                {
                    if (!countriesCovered.Contains(country))
                    {
                        countriesCovered.Add(country);
                    }
                }
                // spend accumulates because the leftover split and the merge below add to the same
                // request.
                request.spend += countryStartNeeded;
                unitsLeft -= countryStartNeeded;

                if (request.group == AIDeployRequest.eGroup.strengthen)
                {
                    remaining.Add(request);
                }
            }
        }

        // At least one bucket is always used: the top sorted request, or else a new strengthen
        // request at the first owned country. That fallback relies on the player owning at least
        // one country.
        if (remaining.Count == 0)
        {
            if (requests.Count > 0)
            {
                remaining.Add(requests[0]);
            }
            else
            {
                remaining.Add(new AIDeployRequest(AIDeployRequest.eGroup.strengthen, _player.countriesOwn[0], new Country[0], unitsLeft, 1, string.Empty, string.Empty));
            }
        }

        Debug.Log("Units left to spend: " + unitsLeft + ", buckets: " + remaining.Count);

        if (unitsLeft > 0)
        {
            // The ideal share is the rounded even split, at least 1, and the last buckets get
            // whatever is left. For example, 5 units over 3 buckets gives an ideal of 2, so the
            // buckets get 2, 2 and 1.
            int ideal = Mathf.Max(1, Mathf.RoundToInt((float)unitsLeft / remaining.Count));
            for (int i = 0; i < remaining.Count; i++)
            {
                int spend = unitsLeft >= ideal ? ideal : unitsLeft;
                if (spend > 0)
                {
                    Debug.Log("  +-- Remain: Spend <color=#4b9040>+" + spend + "x</color> of Remain: " + unitsLeft + " to " + remaining[i].countryStart.name);
                    remaining[i].spend += spend;
                    unitsLeft -= spend;
                }
            }
        }

        //Put together the same countryStart's
        Dictionary<Country, AIDeployRequest> lookUp = new Dictionary<Country, AIDeployRequest>();
        // Buckets with the same start country are merged into the first one seen. The others drop
        // to zero and are filtered out below.
        foreach (AIDeployRequest request in remaining)
        {
            if (!lookUp.ContainsKey(request.countryStart))
            {
                lookUp.Add(request.countryStart, request);
            }
            else
            {
                AIDeployRequest item = lookUp[request.countryStart];
                item.spend += request.spend;
                request.spend = 0;
            }
        }

        //Remove 0 requests
        List<AIDeployRequest> finalRequests = new List<AIDeployRequest>();
        // The result is read from the sorted request list, so the plan keeps priority order, and
        // only requests with a positive spend remain.
        foreach (AIDeployRequest request in requests)
        {
            if (request.spend > 0)
            {
                finalRequests.Add(request);
                Debug.Log("...Spend: " + request.spend + "x @" + request.countryStart);
            }
        }
        return finalRequests;
    }

    protected override AIParam<Country> GetCountry(Country country, params object[] args)
    {
        // While a plan exists, only the plan head's start country scores 1, which makes the choice
        // follow the plan.
        if (_deployRequests.Count > 0)
        {
            return new AIParam<Country>(country, country == _deployRequests[0].countryStart ? 1f : 0, _deployRequests[0].debugQuestion + ", " + _deployRequests[0].debugMessage);
        }
        // With a valid objective, only the objective's start country scores 1.
        if (_player.currentAI.objectives.HasValidObjective())
        {
            bool doDeploy = _player.currentAI.objectives.current.countryStart == country;
            return new AIParam<Country>(country, doDeploy ? 1 : 0, "We have a mission, start with " + _player.currentAI.objectives.current.countryStart.name);
        }

        Player playerStrongest = _player.currentAI.helper.GetContinentStrongestPlayer(country.continent);
        int unitsToDeploy = (int)args[0];
        // This is the country's units plus the amount to deploy, less one. For example, 3 units
        // plus 4 deployed gives 6. It is the attacking strength used for the two goal scores.
        int unitsCountry = country.units + unitsToDeploy - 1;

        float enemyStrength = _player.currentAI.helper.GetEnemyStrength(country);
        float battleDefeat = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float deployed = 0;
        float contPlayerOwn = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        // The score is 1 when the continent's strongest player is an AI. Otherwise it is the share
        // of the continent that this strongest player does not own.
        float contPotOwnBot = playerStrongest.isAi ? 1 : 1f - _player.currentAI.helper.GetContinentOwnership(country.continent, playerStrongest);
        float borderWeakness = _player.currentAI.helper.GetBorderWeakness(country);
        float cardsBonusGoal = _player.currentAI.goals.GetCardsSuperiorGoal(unitsCountry, country, country.Enemies);
        float continentsBonusGoal = _player.currentAI.goals.GetContinentSuperiorGoal(unitsCountry, country, country.Enemies);

        string formular = string.Empty;
        AIDebug.DebugFormat(ref formular, "superCards", cardsBonusGoal, cardsBonusGoal > 0.5f);
        AIDebug.DebugFormat(ref formular, "superConti", continentsBonusGoal, continentsBonusGoal > 0.5f);
        AIDebug.DebugFormat(ref formular, "enemyStr", enemyStrength, enemyStrength > 0.5f);
        AIDebug.DebugFormat(ref formular, "borderWeak", borderWeakness, borderWeakness > 0.5f);
        AIDebug.DebugFormat(ref formular, "battleDefeat", battleDefeat, false);
        AIDebug.DebugFormat(ref formular, "delpoyed", deployed, false);
        AIDebug.DebugFormat(ref formular, "continent_own", contPlayerOwn, contPlayerOwn >= 0.75f);
        AIDebug.DebugFormat(ref formular, "continent_botOwn", contPotOwnBot, false);

        // Each focus weights the factors differently. Aggressive adds 50 each for the card and
        // continent goals; continents and defensive use border and enemy terms only.
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            return new AIParam<Country>(country, (50f * cardsBonusGoal) + (50f * continentsBonusGoal) + (20f * borderWeakness) + (20f * enemyStrength) + (10f * battleDefeat) + (10f * contPlayerOwn) + (5f * deployed), formular);
        }
        else if (_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country, (20f * borderWeakness) + (20f * enemyStrength) + (7f * contPlayerOwn) + (5f * deployed), formular);
        }
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            return new AIParam<Country>(country, (10f * contPotOwnBot) + (10f * (battleDefeat * contPotOwnBot)) + (10f * borderWeakness) + (5f * deployed), formular);
        }
        // Any focus not listed gets a random score, so the choice among countries is random.
        return new AIParam<Country>(country, UnityEngine.Random.value);
    }

    protected override AIParam<int> GetUnitsAmount(int amount, params object[] args)
    {
        // While a plan exists, only an amount equal to the head request's spend scores 1.
        if (_deployRequests.Count > 0)
        {
            return new AIParam<int>(amount, amount == _deployRequests[0].spend ? 1f : 0f, "DS: " + _deployRequests[0].spend + ", " + _deployRequests[0].debugMessage + ", " + _deployRequests[0].debugMessage);
        }
        // With a single unit left, the amount 1 is always taken.
        if (amount == 1 && _player.Units == 1)
        {
            return new AIParam<int>(amount, 1);
        }
        if (_player.currentAI.objectives.HasValidObjective())
        {
            // With a valid objective, all remaining units go to the objective's start country in
            // one deploy.
            bool doDeploy = amount == _player.Units;
            return new AIParam<int>(amount, doDeploy ? 1 : 0, "We have a mission, place maximum units of " + _player.Units);
        }

        // With three or fewer countries, amounts are scored by closeness to an even share. For
        // example, 9 units over 3 countries gives an ideal of 3.
        if (_player.countriesOwn.Length <= 3)
        {
            float ideal = (float)_player.Units / _player.countriesOwn.Length;
            float units = _player.currentAI.helper.GetScoreTowardsIdeal(amount, ideal);
            return new AIParam<int>(amount, units, "Close to ideal of " + ideal);
        }

        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // Aggressive scores grow linearly with the amount, so the largest deploy wins.
            return new AIParam<int>(amount, (float)amount / _player.Units);
        }
        else if (_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive)
        {
            float value = (float)amount / _player.Units;
            // This score peaks at half the units and falls to 0 at none or all. With 10 units, 5
            // scores 1 and 2 scores 1 - 0.3 / 0.5 = 0.4.
            float percentage = 1f - Mathf.Abs(value - 0.5f) / 0.5f;
            return new AIParam<int>(amount, percentage);
        }
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // Player-friendly scores fall as the amount grows, so small deploys are preferred.
            return new AIParam<int>(amount, 1f - (float)amount / _player.Units);
        }
        return new AIParam<int>(amount, UnityEngine.Random.value);
    }

    protected override void AddDeployRequests(Country country, List<AIDeployRequest> requests)
    {
        Country[] enemiesFound = country.EnemiesContinent;
        Country[] enemiesTarget = country.Enemies;

        // Countries with an empty Enemies array add no requests, so only countries with entries in
        // Enemies can appear in the plan.
        if (enemiesTarget.Length == 0)
            return;

        //Has Objective!
        if (_player.currentAI.objectives.HasValidObjective() && _player.currentAI.objectives.current.GetAttackStartFrom() == country)
        {
            requests.Add(
                    new AIDeployRequest(AIDeployRequest.eGroup.objective, country, _player.currentAI.objectives.current.path, _player.currentAI.objectives.current.unitsAttackRequired, 1f, "Objective Take " + _player.currentAI.objectives.current.countryTargets.Length, string.Empty)
                );
        }
        else
        {
            //Count units needed to defeat continent
            List<Player> playersFound = new List<Player>();
            // playersFound holds each distinct owner among the Enemies; its size drives the
            // multiPlayers factor.
            foreach (Country c in country.Enemies)
            {
                if (!playersFound.Contains(c.player))
                    playersFound.Add(c.player);
            }

            float unitsNeeded = _player.currentAI.helper.GetConquerMinUnitsRequired(enemiesFound);
            float enemyStrength = _player.currentAI.helper.GetEnemyStrength(country);
            float continentOwn = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
            float borderWeakness = _player.currentAI.helper.GetBorderWeakness(country);

            string debugCalc = string.Empty;
            AIDebug.DebugFormat(ref debugCalc, "enmyCont", enemiesFound.Length, false);
            AIDebug.DebugFormat(ref debugCalc, "enmyLink", enemiesTarget.Length, false);
            AIDebug.DebugFormat(ref debugCalc, "attackNeedCont", Mathf.RoundToInt(unitsNeeded), false);
            AIDebug.DebugFormat(ref debugCalc, "enmyStr", enemyStrength, enemyStrength >= 0.6f);
            AIDebug.DebugFormat(ref debugCalc, "contMine", continentOwn, false);
            AIDebug.DebugFormat(ref debugCalc, "borderWeak", borderWeakness, borderWeakness >= 0.6f);

            float score = 0f;

            //All balanced
            if (country.Enemies.Length > 0)
            {
                //Defeat players
                List<Player> found = new List<Player>();
                foreach (Country c in country.Enemies)
                {
                    if (!found.Contains(c.player))
                    {
                        found.Add(c.player);
                        // For each distinct enemy owner, a path is searched toward that owner's
                        // countries, and only the first path found is scored.
                        AIPath[] pathPlayer = AIPathFinding.Search(AIPathFinding.eMode.cross, country, c.player.countriesOwn);
                        if (pathPlayer.Length > 0)
                        {
                            float unitsAttack = AIPathFinding.GetUnitsAttackMove(_player, pathPlayer[0].path.ToArray());
                            // The reach factor is the share of the needed attack units already
                            // present, capped at 1. For example, 4 units against 8 needed gives
                            // 0.5.
                            float reachPercentage = Mathf.Clamp01((float)country.units / unitsAttack);

                            // The more distinct owners border this country, the lower the factor.
                            // With 5 players and 2 owners, it is 1 - 2 / 4 = 0.5.
                            float multiPlayers = 1f - (float)playersFound.Count / (GameManager.players.Length - 1);

                            // This is the share of all map countries owned by the enemy player
                            // being scored.
                            float ourStrength = (float)c.player.countriesOwn.Length / (float)PackManager.map.countries.Length;
                            score = AIHelper.ScoreItems(ourStrength, 50, reachPercentage, 20, multiPlayers, 15);
                            requests.Add(
                                    new AIDeployRequest(AIDeployRequest.eGroup.takeover, country, c.player.countriesOwn, unitsAttack, score, "Defeat '" + c.player.name + "'", debugCalc)
                                );
                        }
                    }
                }

                //Take over continent
                if (enemiesFound.Length > 0 && enemiesTarget.Length > 0 && (country.units + _player.Units >= unitsNeeded))
                {
                    AIPath[] path = AIPathFinding.Search(AIPathFinding.eMode.cross, country, enemiesFound);
                    if (path.Length > 0)
                    {
                        float unitsAttack = AIPathFinding.GetUnitsAttackMove(_player, path[0].path.ToArray());
                        float reachPercentage = Mathf.Clamp01((float)country.units / unitsAttack);

                        float multiPlayers = 1f - (float)playersFound.Count / (GameManager.players.Length - 1);
                        // conti is the share of the whole map formed by the continent's enemy
                        // countries.
                        float conti = (float)enemiesFound.Length / PackManager.map.countries.Length;
                        score = AIHelper.ScoreItems(conti, 40, reachPercentage, 20, multiPlayers, 15);
                        requests.Add(
                                new AIDeployRequest(AIDeployRequest.eGroup.takeover, country, enemiesFound, unitsAttack, score, "Take Over: " + country.continent.name, debugCalc)
                            );
                    }
                }

                //Strengthen up
                List<Country> strengthenUp = new List<Country>();
                // An enemy country is added when its owner holds every country of that country's
                // continent.
                foreach (Country c in country.Enemies)
                {
                    int cSize = 0;
                    foreach (Country cc in c.continent.countries)
                    {
                        if (cc.player == c.player)
                            cSize++;
                    }
                    if (cSize >= c.continent.countries.Length)
                        strengthenUp.Add(c);
                }

                //Strengthen up strategic country
                if (strengthenUp.Count > 0)
                {
                    // The weakest such country is targeted. Its requirement is 30% over its units
                    // plus one; for example, 5 units gives ceil(6.5) + 1 = 8.
                    strengthenUp = strengthenUp.OrderBy(o => o.units).ToList();
                    score = 1f;
                    requests.Add(
                            new AIDeployRequest(AIDeployRequest.eGroup.strengthen, country, new[] { strengthenUp.First() }, Mathf.Ceil(strengthenUp.First().units * 1.3f) + 1, score, "Steal Connti bonus", debugCalc)
                        );
                }

                //Strengthen up border
                float spare = country.links.Count - country.Enemies.Length;
                if (spare > 0)
                {
                    float spareBonus = (float)spare / country.links.Count;
                    score = AIHelper.ScoreItems(enemyStrength, 5, continentOwn, 20, borderWeakness, 15, spareBonus, 15);

                    float strongestEnemy = 0;
                    foreach (Country e in country.Enemies)
                    {
                        strongestEnemy = Mathf.Max((float)e.units, strongestEnemy);
                    }

                    // The border requirement follows the strongest adjacent enemy. For example, 6
                    // units gives ceil(7.8) + 1 = 9.
                    requests.Add(
                            new AIDeployRequest(AIDeployRequest.eGroup.strengthen, country, country.Enemies, Mathf.Ceil(strongestEnemy * 1.3f) + 1, score, "Strengthen border", debugCalc)
                        );
                }
            }
        }
    }
}
