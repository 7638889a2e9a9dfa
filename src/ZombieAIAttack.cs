/*
 * Runs one attack step of a bot's turn and scores each choice made along the way. ExecuteAction
 * asks the helper to pick a source country (scored by GetSourceCountry), whether to attack
 * (ShouldAttack), a target (GetTargetCountry) and how many units to move in (GetMoveUnitsAmount).
 * Each scorer returns an AIParam holding the candidate, a weight and a debug string. A valid
 * objective overrides the focus-weighted formulas by giving 1 to the objective's step and 0 to
 * everything else. Every path of the coroutine ends with NextAction, and the game moves to the
 * next phase only when no attack is made. OnConfirmUnitsIfWin is passed to Blitz as the callback
 * that moves the chosen units and sends the attack over the network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ZombieAIAttack : AIAttack
{
    public ZombieAIAttack(Player player) : base(player)
    {

    }

    public override System.Collections.IEnumerator ExecuteAction()
    {
        // A new objective is requested first and its availability is captured now, because the
        // scorers below can cancel it. The captured flag lets the step tell a mission that was
        // dropped apart from one that never existed.
        _player.currentAI.objectives.TryNewObjective();
        bool isObjectivePreviouslyAvailable = _player.currentAI.objectives.HasValidObjective();

        Country countryStart;
        // Candidates are the player's countries returned by GetCountries(_player, 2). The returned
        // flag is tested together with shouldAttack before countryStart is used to pick a target.
        bool isCountryStart = _player.currentAI.helper.GetChoice<Country>(out countryStart, "From which country should we attack", GetSourceCountry, _player.currentAI.helper.GetCountries(_player, 2));

        // Both true and false are scored, with countryStart passed as args[0] even when no source
        // was chosen. ShouldAttack handles a null source by leaving its battle and goal values at
        // zero.
        bool shouldAttack = _player.currentAI.helper.GetChoice<bool>("Should we attack", new object[] { countryStart }, ShouldAttack, true, false);
        if (shouldAttack && isCountryStart)
        {
            Country countryTarget;
            // Candidate targets are the source's enemies, and the source is passed through so that
            // each battle can be measured from it.
            bool isPossible = _player.currentAI.helper.GetChoice<Country>(out countryTarget, "Which country should we attack", new object[] { countryStart }, GetTargetCountry, countryStart.Enemies);
            
            bool isDesperate = _player.currentAI.helper.GetDesperateMode();

            // Scoring can cancel the objective through CheckObjectiveCancellation. When a mission
            // existed at the start but no target could be chosen, the step returns without ending
            // the attack phase, so the next action plans again without that mission.
            if (isObjectivePreviouslyAvailable && !isPossible)
            {
                Debug.Log("An objective got canceled previously, see if we should attack again");
                _player.currentAI.NextAction();
                yield break;
            }

            // Desperate mode lets the attack go ahead even when the choice was not reported
            // possible, provided some target came back.
            if ((isPossible && countryTarget != null) || (isDesperate && countryTarget != null))
            {
                // The move range runs from 1 to units minus one, since one unit stays behind.
                // Mathf.Max keeps the range valid for a one-unit source: with 1 unit, max = max(1,
                // 0) = 1; with 6 units the range is 1..5.
                int min = 1;
                int max = Mathf.Max(min, countryStart.units - 1);
                object[] args = new object[]
                {
                    min 
                    , max
                    , countryStart
                    , countryTarget
                };

                // Every integer in [min, max] is scored by GetMoveUnitsAmount. The args go in the
                // order min, max, source, target, and that method unpacks them by position.
                int count_MoveUnitsIfSuccess = _player.currentAI.helper.GetChoice<int>("How many units to move if we win?", args, GetMoveUnitsAmount, _player.currentAI.helper.GetIterativeArray(min, max));

                // Each target is recorded once, even if it is attacked on several steps.
                if (!_lastCountries.Contains(countryTarget))
                    _lastCountries.Add(countryTarget);

                // The selection highlight and a pause come before any change. The AI can be
                // deactivated during the wait, so activity is checked again before the battle.
                UIManager.game.action.TriggerSelection(true, new Country[] { countryStart, countryTarget });
                yield return new WaitForSeconds(_player.currentAI.time.GetBeforeActionTime());

                if (!_player.currentAI.isStillActive)
                    yield break;

                Country.activeCountries = new Country[] { countryStart, countryTarget };
                Vector3 A = countryStart.position;
                Vector3 B = countryTarget.position;
                // The explosion effect is placed halfway between the two countries, at A + (B - A)
                // / 2.
                UIManager.game.action.TriggerExplosion(true, A + (B - A) / 2f, _player.color, false);

                Player playerToAttack = countryTarget.player;

                // Blitz runs the battle using the chosen move count and OnConfirmUnitsIfWin. On a
                // true result the game-over check runs first, so an ended game stops the AI before
                // any UI update.
                if (_player.currentAI.isStillActive && GameManager.game.Blitz(countryStart, countryTarget, OnConfirmUnitsIfWin, count_MoveUnitsIfSuccess))
                {
                    if (GameManager.CheckGameOver())
                    {
                        _player.currentAI.StopAction();
                        yield break;
                    }
                    UIManager.game.OnUpdateState();
                }
                else if (_player.currentAI.isStillActive)
                {
                    // attack failed
                    NetworkRisk.RefreshState();
                    // After a failed attack, the network state is refreshed and the current
                    // objective is dropped, so the next step plans afresh.
                    _player.currentAI.objectives.CancelObjective();
                }

                UIManager.game.announcement.CheckQueue();

                // After an attack attempt the phase is not advanced: unlike the fall-through path
                // below, Next is not called, so the bot gets another attack step.
                _player.currentAI.NextAction();
                yield break;
            }
        }

        // Reached when no attack is made. After a pause, the game advances to the next phase only
        // if the AI is still active, while NextAction is called in either case.
        yield return new WaitForSeconds(_player.currentAI.time.GetNextPhaseTime());
        if (_player.currentAI.isStillActive)
            GameManager.game.Next(false);
        _player.currentAI.NextAction();
    }

    /// <summary>
    /// Returns a weight for the decision doAttack. The true and false candidates get complementary
    /// weights, w and 1 - w, except under the default focus, which draws a separate random value
    /// for each.
    /// </summary>
    protected override AIParam<bool> ShouldAttack(bool doAttack, params object[] args)
    {
        Country countryFrom = (Country)args[0];

        // Collects all players except this one, used to judge the chance of defeating any
        // opponent.
        List<Player> OtherPlayers = new List<Player>();
        foreach (var player in GameManager.players)
        {
            if (player == _player) continue;
            OtherPlayers.Add(player);
        }

        // Attack conditions
        float ownership = _player.currentAI.helper.GetContinentOwnership(_player);
        float lossChance = _player.currentAI.helper.GetChanceContinentLoss(_player);
        float defeatPlayer = _player.currentAI.helper.GetChanceDefeatPlayer(OtherPlayers.ToArray());

        bool isDesperate = _player.currentAI.helper.GetDesperateMode();

        float countryStartSuccess = 0f;
        float superHandProgressCards = 0f;
        float superHandProgressContinent = 0f;

        // With no source country, the three source-based values stay 0. Unless the bot is
        // desperate, this always ends in the low-success rejection below.
        if (countryFrom != null)
        {
            countryStartSuccess = _player.currentAI.helper.GetBattleSuccessMax(countryFrom);
            // Goals are measured with units - 1, the number of units able to leave the source.
            superHandProgressCards = _player.currentAI.goals.GetCardsSuperiorGoal(countryFrom.units - 1, countryFrom, countryFrom.Enemies);
            superHandProgressContinent = _player.currentAI.goals.GetContinentSuperiorGoal(countryFrom.units - 1, countryFrom, countryFrom.Enemies);
        }

        // difficulty 
        float strictness = 0.5f;

        // The success threshold is 0.5 by default. It drops to 0.4 before any conquest, in
        // desperate mode, or while an unfinished objective is current.
        if (_player.countriesConquered.Count == 0 || isDesperate || (_player.currentAI.objectives.current != null && !_player.currentAI.objectives.current.IsFinished()))
            strictness = 0.4f;

        // print
        string debug = string.Empty;
        AIDebug.DebugFormat(ref debug, "ContinentOwnership", ownership);
        AIDebug.DebugFormat(ref debug, "ContinentLossChance", lossChance);
        AIDebug.DebugFormat(ref debug, "BattleDefeatAPlayer", defeatPlayer);
        AIDebug.DebugFormat(ref debug, "BattleSuccess", countryStartSuccess, countryStartSuccess >= strictness);
        AIDebug.DebugFormat(ref debug, "superCards", superHandProgressCards, superHandProgressCards > .5f);
        AIDebug.DebugFormat(ref debug, "superConinent", superHandProgressContinent, superHandProgressContinent > .5f);
        AIDebug.DebugFormat(ref debug, "desperateMode", isDesperate ? 1f : 0f, isDesperate);
        AIDebug.DebugFormat(ref debug, "conquered?", _player.countriesConquered.Count, _player.countriesConquered.Count == 0);

        // A valid objective forces an attack whenever battle success reaches the threshold,
        // whatever the focus.
        if (_player.currentAI.objectives.HasValidObjective() && countryStartSuccess >= strictness)
        {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, "We have a mission, so yes attack: " + debug);
        }

        // Before any conquest the threshold is 0.4, and any success of 0.35 or more is set to
        // exactly 0.4, so the next test passes. Higher values are lowered too: both 0.37 and 0.9
        // become 0.4.
        if (_player.countriesConquered.Count == 0 && countryStartSuccess >= 0.35f)
        {
            countryStartSuccess = strictness;
        }

        // The attack is declined only when success is under the threshold, average goal progress
        // is under 0.4 and the bot is not desperate. Example: success 0.3 with cards 0.5 and
        // continent 0.2 averages 0.35, so the attack is declined.
        if (countryStartSuccess < strictness && ((superHandProgressCards + superHandProgressContinent) / 2f) < 0.4f && !isDesperate)
        {
            return new AIParam<bool>(doAttack, doAttack ? 0f : 1f, "Hardly any success from '" + ((countryFrom == null) ? "null" : countryFrom.name) + "' with battle Success: " + AIDebug.FormatP(countryStartSuccess) + " / " + AIDebug.FormatP(strictness) + " : " + debug);
        }

        int countryUnitWarning;
        // The out overload supplies the unit figure used in the message, and a desperate bot
        // always chooses to attack here.
        if (_player.currentAI.helper.GetDesperateMode(out countryUnitWarning))
        {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, "Desperate mode: " + _player.countriesOwn.Length + "x below " + countryUnitWarning + "x [2 + " + AIDebug.FormatP(countryStartSuccess) + " x 8]. Wiser to attack to expand shrinking countries");
        }
        
        // ================================================
        // AI FOCUS
        // ================================================
        
        switch (_player.currentAI.focus)
        {
            case AI.Focus.agressive:
                {
                    // Each focus sums weighted factors and divides by a fixed constant, with no
                    // clamping here. Example: aggressive focus with success 0.6 and ownership 0.4,
                    // all else 0, gives (18 + 2) / 37 ≈ 0.54.
                    float chance = 50f * superHandProgressCards + 50f * superHandProgressContinent + 5f * ownership + 2f * lossChance + 30f * countryStartSuccess + 10f * defeatPlayer;
                    float chanceP = chance / 37f;

                    return new AIParam<bool>(doAttack, doAttack ? chanceP : 1f - chanceP, debug);
                }
            case AI.Focus.continents:
                {
                    // Continent focus puts the most weight on ownership. Ownership 0.8 alone gives
                    // 20 / 35 ≈ 0.57.
                    float chance = 50f * superHandProgressCards + 50f * superHandProgressContinent + 25f * ownership + 5f * lossChance + 10f * countryStartSuccess + 5f * defeatPlayer;
                    float chanceP = chance / 35f;

                    return new AIParam<bool>(doAttack, doAttack ? chanceP : 1f - chanceP, debug);
                }
            case AI.Focus.defensive:
                {
                    // Defensive focus leans on battle success (weight 20) and divides by 30.
                    float chance = 50f * superHandProgressCards + 50f * superHandProgressContinent + 5f * ownership + 5f * lossChance + 20f * countryStartSuccess + 2f * defeatPlayer;
                    float chanceP = chance / 30f;

                    return new AIParam<bool>(doAttack, doAttack ? chanceP : 1f - chanceP, debug);
                }
            case AI.Focus.playerFriendly:
                {
                    // EnemiesAreBots is incremented for each linked enemy country whose owner is
                    // not an AI, across all candidate source countries. A neighbour linked to
                    // several of those sources is counted once per link.
                    float EnemiesAreBots = 0f;
                    float TotalConnectedEnemies = 0f;

                    Country[] countriesCanAttack = _player.currentAI.helper.GetCountries(_player, 2);
                    foreach (var country in countriesCanAttack)
                    {
                        foreach (var enemyCountry in country.links)
                        {
                            if (enemyCountry.player == _player)
                                continue;
                            if (!enemyCountry.player.isAi)
                                EnemiesAreBots++;
                            TotalConnectedEnemies++;
                        }
                    }
                    // Example: 3 enemy links, 1 with a non-AI owner, gives 1 - 1/3 ≈ 0.67, which
                    // adds 15 × 0.67 ≈ 10 to the chance.
                    float percentEnemiesAreBots = 1f - (EnemiesAreBots / TotalConnectedEnemies); // NaN if there are no connected enemies

                    float chance = 50f * superHandProgressCards + 50f * superHandProgressContinent + 5f * ownership + 5f * lossChance + 15f * countryStartSuccess + 15f * percentEnemiesAreBots + 2 * defeatPlayer;
                    float chanceP = chance / 40f;

                    return new AIParam<bool>(doAttack, doAttack ? chanceP : 1f - chanceP, debug + ", EnemiesAreBots " + AIDebug.FormatP(percentEnemiesAreBots));
                }
            default:
                // Focus values not listed above give a random weight.
                return new AIParam<bool>(doAttack, UnityEngine.Random.value);
        }
    }

    /// <summary>
    /// Weights one owned country as the attack source, where a weight of 0 rules it out. The focus
    /// formulas are floored at 0.01, so a country that passes the filters keeps a small positive
    /// weight.
    /// </summary>
    protected override AIParam<Country> GetSourceCountry(Country country, params object[] args)
    {
        List<Country> countriesAttackable = new List<Country>();
        // Only neighbours owned by another player count. A country with no such neighbour is
        // rejected before any helper is called.
        foreach (Country countryNeighbour in country.links)
        {
            if (countryNeighbour.player != _player)
                countriesAttackable.Add(countryNeighbour);
        }
        if (countriesAttackable.Count == 0)
            return new AIParam<Country>(country, 0f, "There are no enemies to attack");

        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float chanceContinentLoss = _player.currentAI.helper.GetChanceContinentLoss(country);
        // Every linked country is passed, own ones included.
        float chanceDefeatPlayer = _player.currentAI.helper.GetChanceDefeatPlayer(country.links.ToArray());
        float battleSuccess = _player.currentAI.helper.GetBattleSuccessMax(country);
        float enemiesThreat = _player.currentAI.helper.GetEnemyStrength(country);
        float attackHumanes = _player.currentAI.helper.GetAttackHumans(country);
        float superHandProgressCards = _player.currentAI.goals.GetCardsSuperiorGoal(country.units - 1, country, country.Enemies);
        float superHandProgressContinent = _player.currentAI.goals.GetContinentSuperiorGoal(country.units - 1, country, country.Enemies);

        bool isDesperate = _player.currentAI.helper.GetDesperateMode();
        float stealContinentBonus = _player.currentAI.helper.GetStealContinentBonus(country);

        string info = string.Empty;
        AIDebug.DebugFormat(ref info, "BattleSuccess", battleSuccess, battleSuccess > 0.5f);
        AIDebug.DebugFormat(ref info, "stealConti", stealContinentBonus, stealContinentBonus > 0.5f);
        AIDebug.DebugFormat(ref info, "superCards", superHandProgressCards, superHandProgressCards > 0.5f);
        AIDebug.DebugFormat(ref info, "superConti", superHandProgressContinent, superHandProgressContinent > 0.5f);
        AIDebug.DebugFormat(ref info, "ContinentOwn", continentOwnership, continentOwnership > 0.5f);
        AIDebug.DebugFormat(ref info, "ContinentLoss?", chanceContinentLoss);
        AIDebug.DebugFormat(ref info, "BattleTakeOverPlayer?", chanceDefeatPlayer);
        AIDebug.DebugFormat(ref info, "EnemiesThread", enemiesThreat, enemiesThreat > 0.5f);
        AIDebug.DebugFormat(ref info, "AttackHuman", attackHumanes, attackHumanes > 0.5f);
        AIDebug.DebugFormat(ref info, "isDesperate", isDesperate ? 1f : 0f, isDesperate);
        AIDebug.DebugFormat(ref info, "countriesConquered", _player.countriesConquered.Count);

        // ================================================
        // OBJECTIVES
        // ================================================

        if (_player.currentAI.objectives.HasValidObjective())
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackStartFrom() == country, battleSuccess, 0.4f);
        // Cancellation is checked first, against this candidate's success with a 0.4 threshold. If
        // the objective survives, only its start country gets 1 and every other candidate gets 0.
        if (_player.currentAI.objectives.HasValidObjective())
        {
            Country obj_attackStartCountry = _player.currentAI.objectives.current.GetAttackStartFrom();
            bool isValidAfterObjective = obj_attackStartCountry == country;
            return new AIParam<Country>(country, isValidAfterObjective ? 1f : 0f, "We have a mission, start attacking from " + obj_attackStartCountry.name);
        }

        // In desperate mode these filters are skipped entirely, so a desperate bot may start from
        // a threatened or weak country.
        if (!isDesperate)
        {
            // ================================================
            // FILTER OUT NON USABLE
            // ================================================

            if (enemiesThreat >= 0.6f && !isDesperate && _player.countriesConquered.Count > 0) // if first battle, it's better not to startFrom threading enemy
            {
                // Once the outer test has passed, this return is always taken: after a conquest,
                // any source with an enemy threat of 0.6 or more is rejected.
                if (_player.countriesConquered.Count != 0 || battleSuccess <= 0.6f)
                    return new AIParam<Country>(country, 0f, "To threatening <color=#ff0000>" + AIDebug.FormatP(enemiesThreat) + "</color>. " + info);
            }
            // Before the first conquest, any success of 0.35 or more is set to 0.45 so it clears
            // the cut below. The factor listing in info is also replaced by a note.
            if (battleSuccess >= 0.35f && _player.countriesConquered.Count == 0)
            {
                info = "We haven't conquered yet, lets try taking over a country";
                battleSuccess = 0.45f;
            }
            // Success at or below 0.4 rejects the source: 0.4 itself fails and 0.41 passes.
            if (battleSuccess <= 0.4f)
            {
                return new AIParam<Country>(country, 0f, "Not a great chance on winning a battle with " + AIDebug.FormatP(battleSuccess) + ". " + info);
            }
        }

        // ================================================
        // AI FOCUS
        // ================================================

        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // Example: success 0.6 and threat 0.5, all else 0, gives 30 - 7.5 = 22.5.
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                50f * superHandProgressCards +
                50f * superHandProgressContinent +
                10f * attackHumanes +
                10f * continentOwnership +
                5f * chanceContinentLoss +
                20f * chanceDefeatPlayer +
                50f * battleSuccess +
                -15 * enemiesThreat +
                75f * stealContinentBonus +
                0f
                ), info);
        }
        if (_player.currentAI.focus == AI.Focus.continents)
        {
            // Continent focus weights ownership, loss chance and success at 20 each, and stealing
            // a continent bonus at 60.
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                50f * superHandProgressCards +
                50f * superHandProgressContinent +
                2f * attackHumanes +
                20f * continentOwnership +
                20f * chanceContinentLoss +
                2 * chanceDefeatPlayer +
                20f * battleSuccess +
                -15 * enemiesThreat +
                60f * stealContinentBonus +
                0f
                ), info);
        }
        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            // Defensive focus penalises threat the hardest (-20) and ignores attacks on humans.
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                50f * superHandProgressCards +
                50f * superHandProgressContinent +
                10f * continentOwnership +
                20f * chanceContinentLoss +
                2 * chanceDefeatPlayer +
                10f * battleSuccess +
                -20 * enemiesThreat +
                60f * stealContinentBonus +
                0
                ), info);
        }
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            int human = 0;
            int total = 0;
            foreach (var enemyC in country.links)
            {
                if (enemyC.player == _player)
                    continue;
                if (!enemyC.player.isAi)
                    human++;
                total++;
            }
            // This counts the same neighbours as the earlier enemy check, which already returned
            // when there were none, so total is at least 1 here. Example: 1 non-AI owner out of 4
            // gives 0.25, costing 5 points.
            float percentHuman = ((float)human / total);
            
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                50f * superHandProgressCards +
                50f * superHandProgressContinent +
                20f * continentOwnership +
                5f * chanceContinentLoss +
                5f * chanceDefeatPlayer +
                10f * battleSuccess +
                -10 * enemiesThreat +
                -20f * percentHuman +
                0
                ), info + ", HumanPlayer: " + AIDebug.FormatP(percentHuman));
        }
        // Focus values not listed above give a random weight.
        return new AIParam<Country>(country, Random.value);
    }

    /// <summary>
    /// Weights one enemy neighbour of the source passed in args[0]. Own countries, calls without
    /// args and targets with zero battle success get 0, and the focus scores below are not floored.
    /// </summary>
    protected override AIParam<Country> GetTargetCountry(Country country, params object[] args)
    {
        if (country.player == _player)
            return new AIParam<Country>(country, 0f, "Error: Can't attack own country");
        if (args.Length == 0)
            return new AIParam<Country>(country, 0f, "Error: No correct argument");
        Country countryStart = (Country)args[0];

        // Attack conditions
        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float defeatPlayer = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float battleSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart, country);
        float humansPutReallyHigher = _player.currentAI.helper.GetAttackHumans(countryStart, country);
        // Zero success ends scoring before the steal bonus is computed.
        if (battleSuccess == 0f)
            return new AIParam<Country>(country, 0f, "Error: No Battle Success");
        float stealContinentBonus = _player.currentAI.helper.GetStealContinentBonus(countryStart, country);

        // debug info
        string debug = string.Empty;
        AIDebug.DebugFormat(ref debug, "continent_isMine", continentOwnership);
        AIDebug.DebugFormat(ref debug, "battle_defeatPlayer", defeatPlayer, defeatPlayer > 0.5f);
        AIDebug.DebugFormat(ref debug, "battle_success", battleSuccess, battleSuccess > 0.5f);
        AIDebug.DebugFormat(ref debug, "AttackHuman", humansPutReallyHigher, humansPutReallyHigher > 0.5f);
        AIDebug.DebugFormat(ref debug, "steal_continentBonus", stealContinentBonus, stealContinentBonus > 0.5f);

        // if there's an mission going, focus on that one ;)
        if (_player.currentAI.objectives.HasValidObjective())
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackNext(countryStart) == country, battleSuccess, 0.4f);
        // As in GetSourceCountry, a possible cancellation comes first. A surviving objective
        // allows only its next step from this source and gives every other target 0.
        if (_player.currentAI.objectives.HasValidObjective())
        {
            Country obj_attackNextCountry = _player.currentAI.objectives.current.GetAttackNext(countryStart);
            bool isValidAfterObjective = obj_attackNextCountry == country;
            return new AIParam<Country>(country, isValidAfterObjective ? 1f : 0f, "We have a mission, attack at [" + obj_attackNextCountry.name + "]" + country.name + ": " + debug);
        }

        // Before the first conquest, any success of 0.35 or more, higher values included, is set
        // to exactly 0.4. The next test rejects only values below 0.4, so these targets pass.
        if (_player.countriesConquered.Count == 0 && battleSuccess >= 0.35f)
        {
            battleSuccess = 0.4f;
        }

        if (battleSuccess < 0.4f)
        {
            return new AIParam<Country>(country, 0f, "Cancel: No great battle success " + AIDebug.FormatP(battleSuccess));
        }
        if (_player.currentAI.focus == AI.Focus.agressive)
        {           
            // Scores here can be negative. Example: aggressive focus with success 0.4 and all else
            // 0 gives 8 - 3 = 5.
            return new AIParam<Country>(country, 
                5f * humansPutReallyHigher +
                5f * continentOwnership +
                5f * defeatPlayer +
                20f * battleSuccess +
                -5f * (1f-battleSuccess) +
                35f * stealContinentBonus +
                0, debug);
        }
        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country,
                5f * humansPutReallyHigher +
                20f * continentOwnership +
                5f * defeatPlayer +
                10f * battleSuccess +
                -5f * (1f - battleSuccess) +
                35f * stealContinentBonus +
                0, debug);
        }
        if (_player.currentAI.focus == AI.Focus.continents)
        {
            // Continent focus ignores attacks on humans and penalises a likely loss less (-2).
            return new AIParam<Country>(country,
                20f * continentOwnership +
                5f * defeatPlayer +
                10f * battleSuccess +
                -2f * (1f - battleSuccess) +
                35f * stealContinentBonus +
                0, debug);
        }
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // EnemyIsBot is 1 when the owner is not an AI, which costs 10 points.
            float EnemyIsBot = country.player.isAi ? 0f : 1f;
            return new AIParam<Country>(country, 
                5f * continentOwnership + 
                5f * defeatPlayer + 
                10f * battleSuccess -
                10f * EnemyIsBot - 
                2f * (1f - battleSuccess) + 
                0, debug);
        }
        // Focus values not listed above give a random weight.
        return new AIParam<Country>(country, Random.value, debug);
    }

    /// <summary>
    /// Scores one candidate move count against a sweet value derived from how exposed the target is
    /// compared with the source.
    /// </summary>
    protected override AIParam<int> GetMoveUnitsAmount(int value, params object[] args)
    {
        // The int bounds are widened to float so the ratios below use float arithmetic.
        float min = (int)args[0];
        float max = (int)args[1];
        Country from = (Country)args[2];
        Country targetCountry = (Country)args[3];

        // if there's an mission going, focus on that one ;)
        if (_player.currentAI.objectives.HasValidObjective())
        {
            // With a mission, only moving the maximum scores 1.
            bool isSweet = value == max;
            return new AIParam<int>(value, isSweet ? 1f : 0f, "We have a mission, move all " + max + " units after battle");
        }

        float countAdjEnemiesFrom = from.CountEnemies;
        float countAdjEnemiesTarget = targetCountry.CountEnemies;
        float weaknessBorderFrom = _player.currentAI.helper.GetBorderWeakness(from);
        float weaknessBorderTarget = _player.currentAI.helper.GetBorderWeakness(targetCountry);
        float threatFrom = _player.currentAI.helper.GetEnemyStrength(from);
        float threatTarget = _player.currentAI.helper.GetEnemyStrength(targetCountry);

        // Only the source's border weakness is replaced when it is NaN.
        if (float.IsNaN(weaknessBorderFrom)) weaknessBorderFrom = 0f;

        float depValueFrom = 0f;
        float depValueTarget = 0f;

        depValueFrom += countAdjEnemiesFrom * 5f;
        depValueTarget += countAdjEnemiesTarget * 5f;
        depValueFrom += weaknessBorderFrom * 5f;
        depValueTarget += weaknessBorderTarget * 5f;
        depValueFrom += threatFrom * 10f;
        depValueTarget += threatTarget * 10f;

        // The target's share of the combined exposure. Example: a source with 2 enemies, weakness
        // 0 and threat 0.2 scores 12; a target with 3 enemies, weakness 0.5 and threat 0.4 scores
        // 21.5; the share is 21.5 / 33.5 ≈ 0.64.
        float depValueTotal = depValueTarget / (depValueFrom + depValueTarget);
        // The share is mapped into the range. With min 1, max 5 and share 0.64, the sweet value is
        // round(1 + 0.64 × 4) = round(3.57) = 4.
        int sweetValue = Mathf.RoundToInt(min + depValueTotal * (max - min));

        string debug = "[" + min + " to " + max + "], sweet: " + sweetValue + ", ";
        // These ratios show each factor's target share, with its weight in brackets, for the debug
        // string only.
        debug += "count[5] " + AIDebug.FormatP(countAdjEnemiesTarget / (countAdjEnemiesFrom + countAdjEnemiesTarget)) + ", ";
        debug += "borderWeak[5] " + AIDebug.FormatP(weaknessBorderTarget / (weaknessBorderFrom + weaknessBorderTarget)) + ", ";
        debug += "strength[10] " + AIDebug.FormatP(threatTarget / (threatFrom + threatTarget)) + ", ";
        debug += "total " + AIDebug.FormatP(depValueTotal);

        // Example: value 2, sweet value 4, range 1..5 gives diff 2 and a score of 1 - 2/4 = 0.5.
        float diff = Mathf.Abs(value - sweetValue);
        // Linear falloff: on the sweet value the score is 1, at the far end of the range it
        // reaches 0; when min equals max the only option scores 1.
        float diffP = max > min ? 1f - (diff / (max - min)) : 1f;
        return new AIParam<int>(value, diffP, debug);
    }

    /// <summary>
    /// Treats countries[0] as the source and countries[1] as the target. The target's units are set
    /// to countUnits, not added to, and the same number leaves the source. The battle's players and
    /// attacker counts are then read from the units UI and sent over the network before state is
    /// refreshed.
    /// </summary>
    void OnConfirmUnitsIfWin(int countUnits, Country[] countries, bool isAutoExecute)
    {
        countries[1].units = countUnits;
        countries[0].units -= countUnits;
        int[] attackers;
        Player[] players;
        UIManager.game.units.GetArguments(out players, out attackers);
        NetworkRisk.Attack(countries[0], countries[1], players[0], players[1], attackers[0], attackers[1]);
        NetworkRisk.RefreshState();
        UIManager.game.OnUpdateState();
    }
}
