/*
 * Runs one attack step of the classic AI's turn as a Unity coroutine and supplies the scoring
 * callbacks that step uses. ExecuteAction asks the helper to pick a source country scored by
 * GetSourceCountry, a yes/no scored by ShouldAttack, a target scored by GetTargetCountry and an
 * amount of units scored by GetMoveUnitsAmount. It then highlights the pair, waits, and calls
 * GameManager.game.Blitz with OnConfirmUnitsIfWin as the unit-moving callback. All callbacks read
 * the shared AI state (objectives, focus, helper and goals metrics), and the source and target
 * scorers may cancel the current objective while they run. Attack paths end with NextAction, game
 * over ends with StopAction, and if no attack is made the coroutine advances the game phase with
 * Next(false).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ClassicAIAttack : AIAttack {

    public ClassicAIAttack(Player player) : base(player) { }

    public override IEnumerator ExecuteAction() {
        _player.currentAI.objectives.TryNewObjective();
        // Check if we previously had an objective of capturing the continent.
        // This stores if we had an objective from previous moments which is now canceled without
        bool isObjectivePreviouslyAvailable = _player.currentAI.objectives.HasValidObjective();

        // The flag above is captured before any scoring runs, because GetSourceCountry and
        // GetTargetCountry call CheckObjectiveCancellation and can drop the objective; comparing
        // it with isPossible below is how a cancellation during this step is noticed.
        Country countryStart;
        // GetChoice returns whether a source was chosen and writes it to countryStart; each
        // candidate from GetCountries(_player, 2) is scored by GetSourceCountry.
        bool isCountryStart = _player.currentAI.helper.GetChoice<Country>(out countryStart, "From which country should we attack", GetSourceCountry, _player.currentAI.helper.GetCountries(_player, 2));
        // Both true and false are scored by ShouldAttack with countryStart as args[0]; this runs
        // before isCountryStart is checked, so ShouldAttack guards against a null country.
        bool shouldAttack = _player.currentAI.helper.GetChoice<bool>("Should we attack", new object[] { countryStart }, ShouldAttack, true, false);

        if (shouldAttack && isCountryStart) {
            Country countryTarget;
            // Candidate targets are the source's Enemies, and countryStart is handed to
            // GetTargetCountry as args[0] so each target is scored against this attacker.
            bool isPossible = _player.currentAI.helper.GetChoice<Country>(out countryTarget, "Which country should we attack", new object[] { countryStart }, GetTargetCountry, countryStart.Enemies);

            // Desperate mode lets the attack go ahead below even when GetChoice reports no good
            // target, provided it still returned one.
            bool isDesperate = _player.currentAI.helper.GetDesperateMode();

            // If there is an objective to attack, which is now cancelled, we shouldn't
            // attack at all, because that means we ran out of good targets to attack
            if (isObjectivePreviouslyAvailable && !isPossible) {
                Debug.Log("An objective got canceled previously, see if we should attack again");
                _player.currentAI.NextAction();
                yield break;
            }

            // If isPossible = false, it's probably because objective targets this country behind attack.
            if ((isPossible && countryTarget != null) || (isDesperate && countryTarget != null)) {
                // At least one unit stays behind, so the move range is 1 to units - 1; with 5
                // units that is 1..4, and with 1 unit Mathf.Max keeps the range at 1..1.
                int count_MoveUnitsMin = 1;
                int count_MoveUnitsMax = Mathf.Max(count_MoveUnitsMin, countryStart.units - 1);
                // The order of these arguments is the layout GetMoveUnitsAmount reads back from
                // args[0..3].
                object[] args = new object[] { count_MoveUnitsMin, count_MoveUnitsMax, countryStart, countryTarget };
                // The amount is chosen before the battle and only applied through
                // OnConfirmUnitsIfWin when Blitz calls it.
                int count_MoveUnitsIfSuccess = _player.currentAI.helper.GetChoice<int>("How many units to move if we win?", args, GetMoveUnitsAmount, _player.currentAI.helper.GetIterativeArray(count_MoveUnitsMin, count_MoveUnitsMax));


                // _lastCountries keeps each targeted country once, so repeated attacks on the same
                // target add no duplicates.
                if(!_lastCountries.Contains(countryTarget))
                    _lastCountries.Add(countryTarget);

                // Wait a moment in between attacks
                UIManager.game.action.TriggerSelection(true, countryStart, countryTarget);
                // The AI can be stopped while the coroutine waits, so activity is checked again
                // afterwards; in that case the step exits without calling NextAction.
                yield return new WaitForSeconds(_player.currentAI.time.GetBeforeActionTime());
                if (!_player.currentAI.isStillActive)
                    yield break;
                Country.activeCountries = new Country[] { countryStart, countryTarget };

                // The explosion is placed at the midpoint between the two countries; for a start
                // at (0,0,0) and a target at (4,2,0) it is (2,1,0).
                Vector3 posExplosion = countryStart.position + ((countryTarget.position - countryStart.position) / 2.0f);
                UIManager.game.action.TriggerExplosion(true, posExplosion, _player.color, false);
                Player playerToAttack = countryTarget.player;



                // isStillActive is tested again so a stopped AI does not start a battle; if it was
                // stopped, neither branch runs, but the announcement check and NextAction still
                // happen.
                if (_player.currentAI.isStillActive && GameManager.game.Blitz(countryStart, countryTarget, OnConfirmUnitsIfWin, count_MoveUnitsIfSuccess)) {
                    // On game over the AI is stopped instead of being told to take another action.
                    if (GameManager.CheckGameOver()) {
                        _player.currentAI.StopAction();
                        yield break;
                    }

                    UIManager.game.OnUpdateState();


                } else if (_player.currentAI.isStillActive) {
                    // When Blitz returns false, the network state is refreshed and the current
                    // objective is dropped, so the next step chooses afresh.
                    NetworkRisk.RefreshState();
                    _player.currentAI.objectives.CancelObjective();
                }

                UIManager.game.announcement.CheckQueue();
                // After an attack the step ends without calling Next, so the AI can make another
                // attack rather than leave the phase.
                _player.currentAI.NextAction();
                yield break;
            }
        }

        // Wait a moment in between attacks
        yield return new WaitForSeconds(_player.currentAI.time.GetNextPhaseTime());
        if(_player.currentAI.isStillActive)
            GameManager.game.Next(false);
        _player.currentAI.NextAction();
    }

    /// <summary>
    /// Scores one yes/no option for attacking from args[0]; in the formula branches the weight for
    /// true is P and for false 1 - P, so the two options mirror each other.
    /// </summary>
    protected override AIParam<bool> ShouldAttack(bool doAttack, params object[] args) {
        Country country = (Country)args[0];

        // The defeat chance is measured against every other player in the game, not only
        // neighbours.
        List<Player> enemies = new List<Player>();
        foreach (Player player in GameManager.players) {
            if (player != _player)
                enemies.Add(player);
        }

        float continentOwnership    = _player.currentAI.helper.GetContinentOwnership(_player);
        float isContinentLossChance = _player.currentAI.helper.GetChanceContinentLoss(_player);
        float isPlayerDefeatChance  = _player.currentAI.helper.GetChanceDefeatPlayer(enemies.ToArray());

        bool isDesperateMode        = _player.currentAI.helper.GetDesperateMode();

        float isBattleSuccessBalance = 0f;
        float isContinentSuperiorGoal = 0f;
        float isCardsSuperiorGoal = 0f;

        // With a null country the three country-specific factors stay at 0, which pushes toward
        // the rejection branch below unless desperate mode is on.
        if (country != null) {
            isBattleSuccessBalance = _player.currentAI.helper.GetBattleSuccessMax(country);
            isCardsSuperiorGoal = _player.currentAI.goals.GetCardsSuperiorGoal(country.units - 1, country, country.Enemies);
            isContinentSuperiorGoal = _player.currentAI.goals.GetContinentSuperiorGoal(country.units - 1, country, country.Enemies);
        }

        // The success threshold is 0.5, lowered to 0.4 when nothing has been conquered yet, in
        // desperate mode, or when there is an unfinished current objective; since && binds tighter
        // than ||, the last test is a single clause (current is non-null and not finished).
        float influenceBattleSuccess = 0.5f;
        if (_player.countriesConquered.Count == 0 || isDesperateMode || _player.currentAI.objectives.current != null && !_player.currentAI.objectives.current.IsFinished())
            influenceBattleSuccess = 0.4f;
        


        // dt collects the named factor values through AIDebug.DebugFormat and is passed along as
        // the info text of the returned AIParam.
        string dt = string.Empty;
        AIDebug.DebugFormat(ref dt, "ContinentOwnership", continentOwnership);
        AIDebug.DebugFormat(ref dt, "ContinentLossChance", isContinentLossChance);
        AIDebug.DebugFormat(ref dt, "BattleDefeatAPlayer", isPlayerDefeatChance);
        AIDebug.DebugFormat(ref dt, "BattleSuccess", isBattleSuccessBalance, isBattleSuccessBalance >= influenceBattleSuccess);
        AIDebug.DebugFormat(ref dt, "superCards", isCardsSuperiorGoal, isCardsSuperiorGoal > 0.5f);
        AIDebug.DebugFormat(ref dt, "superConinent", isContinentSuperiorGoal, isContinentSuperiorGoal > 0.5f);
        AIDebug.DebugFormat(ref dt, "desperateMode", isDesperateMode ? 1f : 0f, isDesperateMode);
        AIDebug.DebugFormat(ref dt, "conquered?", _player.countriesConquered.Count, _player.countriesConquered.Count == 0);

        // SHOULD ATTACK (low continent count, low cards, high continent chance)

        // IF WE HAVE A CONTINENT ACCOMPLISHMENT, ALWAYS WIN!!
        if (_player.currentAI.objectives.HasValidObjective() && isBattleSuccessBalance >= influenceBattleSuccess) {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, "We have a mission, so yes attack: " + dt);
        
        // QUICK WIN, DON'T THINK TOO MUCH, JUST WIN
        } else if (_player.countriesConquered.Count == 0 && isBattleSuccessBalance >= 0.35f) {
            isBattleSuccessBalance = influenceBattleSuccess;
        
        // THERE IS NO CHANCE OF SUCCESS, WE SHOUlD SEEK TO INVEST SOMEWHERE ELSE
        } else if (isBattleSuccessBalance < influenceBattleSuccess && (isCardsSuperiorGoal + isContinentSuperiorGoal) / 2f < 0.4f && !isDesperateMode) {
            return new AIParam<bool>(doAttack, doAttack ? 0f : 1f, "Hardly any success from '" + (country == null ? "null" : country.name) + "' with battle Success: " + AIDebug.FormatP(isBattleSuccessBalance) + " / " + AIDebug.FormatP(influenceBattleSuccess) + " : " + dt);
        }

        int requiredUnitsForDesperateMode = 0;
        // This second desperate-mode query also returns the required unit figure used only in the
        // info text, and it forces weight 1 for attacking.
        if (_player.currentAI.helper.GetDesperateMode(out requiredUnitsForDesperateMode)) {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, "Desperate mode: " + _player.countriesOwn.Length + "x below " + requiredUnitsForDesperateMode + "x [2 + " + AIDebug.FormatP(isBattleSuccessBalance) + " x 8]. Wiser to attack to expand shrinking countries");
        }

        // Each focus uses its own weights and divisor; for aggressive with no goals, ownership
        // 0.5, loss 0.2, success 0.6 and defeat 0.1, total = 2.5 + 0.4 + 18 + 1 = 21.9 and P =
        // 21.9 / 37 ≈ 0.59.
        if (_player.currentAI.focus == AI.Focus.agressive) {
            float total = (50 * isCardsSuperiorGoal) +
                          (50 * isContinentSuperiorGoal) +
                          (5 * continentOwnership) + (2 * isContinentLossChance) +
                          (30 * isBattleSuccessBalance) + (10 * isPlayerDefeatChance);
            float P = total / 37f;
            return new AIParam<bool>(doAttack, doAttack ? P : 1f - P, dt);
        } else if (_player.currentAI.focus == AI.Focus.continents) {
            // Continents focus weights continent ownership at 25 and battle success at only 10,
            // divided by 35.
            float total = (50 * isCardsSuperiorGoal) +
                          (50 * isContinentSuperiorGoal) +
                          (25 * continentOwnership) + (5 * isContinentLossChance) +
                          (10 * isBattleSuccessBalance) + (5 * isPlayerDefeatChance);
            float P = total / 35f;
            return new AIParam<bool>(doAttack, doAttack ? P : 1f - P, dt);
        } else if (_player.currentAI.focus == AI.Focus.defensive) {
            // Defensive focus gives continent loss and battle success more weight than defeating a
            // player, divided by 30.
            float total = (50 * isCardsSuperiorGoal) +
                          (50 * isContinentSuperiorGoal) +
                          (5 * continentOwnership) + (5 * isContinentLossChance) +
                          (20 * isBattleSuccessBalance) + (2 * isPlayerDefeatChance);
            float P = total / 30f;
            return new AIParam<bool>(doAttack, doAttack ? P : 1f - P, dt);
        } else if (_player.currentAI.focus == AI.Focus.playerFriendly) {
            // For player-friendly focus, every foreign link of the candidate source countries is
            // counted, and amount counts those owned by non-AI players; 3 of 10 gives isEnemiesBot
            // 0.7, which raises the score when the enemies are bots.
            float amount = 0f;
            float countriesTotal = 0f;
            Country[] countriesArray = _player.currentAI.helper.GetCountries(_player, 2);
            for (int i = 0; i < countriesArray.Length; i++) {
                Country country2 = countriesArray[i];
                for (int j = 0; j < country2.links.Count; j++) {
                    Country linkedCountry = country2.links[j];
                    if (linkedCountry.player != _player) {
                        if (!linkedCountry.player.isAi)
                            amount++;
                        countriesTotal++;
                    }
                }
            }
            float isEnemiesBot = 1f - (amount / countriesTotal);
            float total = (50 * isCardsSuperiorGoal) +
                          (50 * isContinentSuperiorGoal) +
                          (5 * continentOwnership) + (5 * isContinentLossChance) +
                          (15 * isBattleSuccessBalance) + (15 * isEnemiesBot) +
                          (2 * isPlayerDefeatChance);
            float P = total / 40f;
            return new AIParam<bool>(doAttack, doAttack ? P : 1f - P, dt + ", EnemiesAreBots " + AIDebug.FormatP(isEnemiesBot));
        }


        // A focus value not covered above gets a random weight.
        return new AIParam<bool>(doAttack, Random.value);
    }

    /// <summary>
    /// Scores one candidate source country for the attack; the weight depends on its foreign
    /// neighbours, objective, desperate mode and AI focus.
    /// </summary>
    protected override AIParam<Country> GetSourceCountry(Country country, params object[] args) {
        List<Country> enemies = new List<Country>();
        foreach (Country link in country.links) {
            if (link.player != _player)
                enemies.Add(link);
        }
        // A country with no foreign-owned neighbour cannot start an attack and gets weight 0.
        if (enemies.Count == 0) {
            return new AIParam<Country>(country, 0.0f, "There are no enemies to attack");
        }

        float continentOwnership    = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float isContinentLossChance = _player.currentAI.helper.GetChanceContinentLoss(country);
        float isPlayerDefeatChance  = _player.currentAI.helper.GetChanceDefeatPlayer(country.links.ToArray());
        float isBattleSuccessBalance = _player.currentAI.helper.GetBattleSuccessMax(country);

        float enemyStrength = _player.currentAI.helper.GetEnemyStrength(country);
        float humanEnemyBalance = _player.currentAI.helper.GetAttackHumans(country);

        float isCardsSuperiorGoal = _player.currentAI.goals.GetCardsSuperiorGoal(country.units - 1, country, country.Enemies);
        float isContinentSuperiorGoal = _player.currentAI.goals.GetContinentSuperiorGoal(country.units - 1, country, country.Enemies);

        bool isDesperateMode = _player.currentAI.helper.GetDesperateMode();
        float isStealContinentHalf = _player.currentAI.helper.GetStealContinentBonus(country);

        string dt = string.Empty;
        AIDebug.DebugFormat(ref dt, "BattleSuccess", isBattleSuccessBalance, isBattleSuccessBalance > 0.5f);
        AIDebug.DebugFormat(ref dt, "stealConti", isStealContinentHalf, isStealContinentHalf > 0.5f);
        AIDebug.DebugFormat(ref dt, "superCards", isCardsSuperiorGoal, isCardsSuperiorGoal > 0.5f);
        AIDebug.DebugFormat(ref dt, "superConti", isContinentSuperiorGoal, isContinentSuperiorGoal > 0.5f);
        AIDebug.DebugFormat(ref dt, "ContinentOwn", continentOwnership, continentOwnership > 0.5f);
        AIDebug.DebugFormat(ref dt, "ContinentLoss?", isContinentLossChance);
        AIDebug.DebugFormat(ref dt, "BattleTakeOverPlayer?", isPlayerDefeatChance);
        AIDebug.DebugFormat(ref dt, "EnemiesThread", enemyStrength, enemyStrength > 0.5f);
        AIDebug.DebugFormat(ref dt, "AttackHuman", humanEnemyBalance, humanEnemyBalance > 0.5f);
        AIDebug.DebugFormat(ref dt, "isDesperate", isDesperateMode ? 1f : 0f, isDesperateMode);
        AIDebug.DebugFormat(ref dt, "countriesConquered", _player.countriesConquered.Count);


        if (_player.currentAI.objectives.HasValidObjective()) {
            // The check gets whether this country is the objective's start, its best battle
            // success and the 0.4 limit; the validity test is repeated afterwards because this
            // call can cancel the objective.
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackStartFrom() == country, isBattleSuccessBalance, 0.4f);
        }

        if (_player.currentAI.objectives.HasValidObjective()) {
            Country attackFrom = _player.currentAI.objectives.current.GetAttackStartFrom();
            bool isMatch = attackFrom == country;
            // While an objective is valid, only its start country gets weight 1 and every other
            // country gets 0.
            return new AIParam<Country>(country, isMatch ? 1f : 0f, "We have a mission, start attacking from " + attackFrom.name);
        } else if (isDesperateMode) {
            // Fallthrough
        } else {
            // Once something has been conquered this turn, a neighbourhood whose enemy strength is
            // at least 0.6 gets weight 0.
            if (enemyStrength >= 0.6f && !isDesperateMode && _player.countriesConquered.Count > 0) {
                if (_player.countriesConquered.Count != 0 || isBattleSuccessBalance <= 0.6f) // If we didn't yet conquer a country, and we do have a good success at winning, we should attack certain countries even though its threateningly strong
                    return new AIParam<Country>(country, 0f, "To threatening <color=#ff0000>" + AIDebug.FormatP(enemyStrength) + "</color>. " + dt);
            } else if (isBattleSuccessBalance >= 0.35f && _player.countriesConquered.Count == 0) {
                // dt is replaced here, so the info for this candidate carries only this message,
                // and success is set to 0.45 so it passes the 0.4 cut below.
                dt = "We haven't conquered yet, lets try taking over a country";
                isBattleSuccessBalance = 0.45f;
            }

            // Outside desperate mode or an objective, a best success of 0.4 or lower rules the
            // country out.
            if (isBattleSuccessBalance <= 0.4f) {
                return new AIParam<Country>(country, 0f, "Not a great chance on winning a battle with " + AIDebug.FormatP(isBattleSuccessBalance) + ". " + dt);
            }
        }

        if (_player.currentAI.focus == AI.Focus.agressive) {
            // Each focus score is floored at 0.01 with Mathf.Max, so an eligible country keeps a
            // small positive weight even when enemy strength outweighs everything else.
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                (50 * isCardsSuperiorGoal) +
                (50 * isContinentSuperiorGoal) +
                (10 * humanEnemyBalance) + (10 * continentOwnership) + (5 * isContinentLossChance) + (20 * isPlayerDefeatChance) +
                (50 * isBattleSuccessBalance) - (15 * enemyStrength) +
                (75 * isStealContinentHalf)), dt);
        }

        if (_player.currentAI.focus == AI.Focus.continents) {
            return new AIParam<Country>(country, Mathf.Max(0.01f,
                (50 * isCardsSuperiorGoal) +
                (50 * isContinentSuperiorGoal) +
                (2 * humanEnemyBalance) + (20 * continentOwnership) + (20 * isContinentLossChance) + (2 * isPlayerDefeatChance) +
                (20 * isBattleSuccessBalance) - (15 * enemyStrength) +
                (60 * isStealContinentHalf)), dt);
        }

        if (_player.currentAI.focus == AI.Focus.defensive) {
            return new AIParam<Country>(country, Mathf.Max(0.01f, 
                (50 * isCardsSuperiorGoal) +
                (50 * isContinentSuperiorGoal) +
                (10 * continentOwnership) + (20 * isContinentLossChance) + (2 * isPlayerDefeatChance) +
                (10 * isBattleSuccessBalance) - (20 * enemyStrength) +
                (60 * isStealContinentHalf)), dt);
        }

        if (_player.currentAI.focus == AI.Focus.playerFriendly) {
            // aiCountries is incremented only for links whose owner has isAi false; humanState is
            // that count over all foreign links, so 1 of 4 gives 0.25 and takes 5 off the score.
            int aiCountries = 0;
            int allCountries = 0;
            foreach (Country link in country.links) {
                if (link.player != _player) {
                    if (!link.player.isAi)
                        aiCountries++;
                    allCountries++;
                }
            }

            float humanState = (aiCountries / (float)allCountries);

            return new AIParam<Country>(country, Mathf.Max(0.01f, 
                (50 * isCardsSuperiorGoal) + 
                (50 * isContinentSuperiorGoal) + 
                (20 * continentOwnership) + (5 * isContinentLossChance) + (5 * isPlayerDefeatChance) + 
                (10 * isBattleSuccessBalance) - (10 * enemyStrength) - (20 * humanState)), dt + ", HumanPlayer: " + AIDebug.FormatP(humanState));
        }

        return new AIParam<Country>(country, Random.value);
    }

    /// <summary>
    /// Scores one target for the attacker passed in args[0]; an own country, missing args or a
    /// battle success of exactly 0 give weight 0.
    /// </summary>
    protected override AIParam<Country> GetTargetCountry(Country country, params object[] args) {
        if (country.player == _player) {
            return new AIParam<Country>(country, 0f, "Error: Can't attack own country");
        }
        if (args.Length == 0) {
            return new AIParam<Country>(country, 0f, "Error: No correct argument");
        }
        Country countryAttackingCountry = (Country)args[0];
        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float isPlayerDefeatChance = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float isBattleSuccessBalance = _player.currentAI.helper.GetBattleSuccess(countryAttackingCountry, country);
        float humanEnemyBalance = _player.currentAI.helper.GetAttackHumans(countryAttackingCountry, country);

        if (isBattleSuccessBalance == 0) {
            return new AIParam<Country>(country, 0f, "Error: No Battle Success");
        }

        float isStealContinentHalf = _player.currentAI.helper.GetStealContinentBonus(countryAttackingCountry, country);

        string dt = string.Empty;
        AIDebug.DebugFormat(ref dt, "continent_isMine", continentOwnership);
        AIDebug.DebugFormat(ref dt, "battle_defeatPlayer", isPlayerDefeatChance, isPlayerDefeatChance > 0.5f);
        AIDebug.DebugFormat(ref dt, "battle_success", isBattleSuccessBalance, isBattleSuccessBalance > 0.5f);
        AIDebug.DebugFormat(ref dt, "AttackHuman", humanEnemyBalance, humanEnemyBalance > 0.5f);
        AIDebug.DebugFormat(ref dt, "steal_continentBonus", isStealContinentHalf, isStealContinentHalf > 0.5f);

        if (_player.currentAI.objectives.HasValidObjective()) {
            // This follows the same pattern as GetSourceCountry but matches against the
            // objective's next target from this attacker; the re-check catches a cancellation.
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackNext(countryAttackingCountry) == country, isBattleSuccessBalance, 0.4f);
        }

        if (_player.currentAI.objectives.HasValidObjective()) {
            Country attackCountry = _player.currentAI.objectives.current.GetAttackNext(countryAttackingCountry);
            bool isMatch = attackCountry == country;
            return new AIParam<Country>(country, isMatch ? 1f : 0f, "We have a mission, attack at [" + attackCountry.name + "]" + country.name + ": " + dt);
        
        } else if (_player.countriesConquered.Count == 0 && isBattleSuccessBalance >= 0.35f) {
            // With no conquest yet, a success of at least 0.35 is raised to exactly 0.4, the
            // lowest value that escapes the cut in the next branch.
            isBattleSuccessBalance = 0.4f;

        } else if (isBattleSuccessBalance < 0.4f) {
            return new AIParam<Country>(country, 0f, "Cancel: No great battle success " + AIDebug.FormatP(isBattleSuccessBalance));
        }

        // Target totals are not floored, so they can be negative; the -5 * (1 - success) term
        // takes up to 5 off for a likely loss. For example, ownership 0.5 and success 0.6 with the
        // other factors 0 give 2.5 + 12 - 2 = 12.5.
        if (_player.currentAI.focus == AI.Focus.agressive) {
            float total = 5 * humanEnemyBalance + 5 * continentOwnership + 5 * isPlayerDefeatChance + 20 * isBattleSuccessBalance - 5 * (1f - isBattleSuccessBalance) + 35 * isStealContinentHalf;
            return new AIParam<Country>(country, total, dt);
        } else if (_player.currentAI.focus == AI.Focus.defensive) {
            float total = 5 * humanEnemyBalance + 20 * continentOwnership + 5 * isPlayerDefeatChance + 10 * isBattleSuccessBalance - 5 * (1f - isBattleSuccessBalance) + 35 * isStealContinentHalf;
            return new AIParam<Country>(country, total, dt);
        } else if (_player.currentAI.focus == AI.Focus.continents) {
            float total = 20 * continentOwnership + 5 * isPlayerDefeatChance + 10 * isBattleSuccessBalance - 2 * (1f - isBattleSuccessBalance) + 35 * isStealContinentHalf;
            return new AIParam<Country>(country, total, dt);
        } else if (_player.currentAI.focus == AI.Focus.playerFriendly) {
            // A target owned by a non-AI player loses 10 under player-friendly focus.
            float human = country.player.isAi ? 0f : 1f;
            float total = 5 * continentOwnership + 5 * isPlayerDefeatChance + 10 * isBattleSuccessBalance - 10 * human - 2 * (1f - isBattleSuccessBalance);
            return new AIParam<Country>(country, total, dt);
        }

        return new AIParam<Country>(country, Random.value, dt);
    }

    /// <summary>
    /// Callback handed to Blitz: the target gets exactly countUnits and the source loses them, so a
    /// source of 6 moving 3 leaves 3 and 3. The attack is then sent through NetworkRisk with the
    /// players and cards taken from the units UI.
    /// </summary>
    private void OnConfirmUnitsIfWin(int countUnits, Country[] countries, bool isAutoExecute) {
        countries[1].units = countUnits;
        countries[0].units -= countUnits;

        int[] cards;
        Player[] players;
        UIManager.game.units.GetArguments(out players, out cards);

        NetworkRisk.Attack(countries[0], countries[1], players[0], players[1], cards[0], cards[1]);
        NetworkRisk.RefreshState();
        UIManager.game.OnUpdateState();
    }

    /// <summary>
    /// Scores one candidate amount; args follow the layout built in ExecuteAction (min, max, start,
    /// target).
    /// </summary>
    protected override AIParam<int> GetMoveUnitsAmount(int value, params object[] args) {
        float count_MoveUnitsMin = (int)args[0];
        float count_MoveUnitsMax = (int)args[1];
        Country countryStart = (Country)args[2];
        Country countryTarget = (Country)args[3];

        // Check if we are suppose to move the amount required to take over the continent
        // In a objective. We cannot favorise this when we are suppose to be in the minimum
        // state, but instead favorise that over all good values

        bool hasObjective = _player.currentAI.objectives.HasValidObjective();
        if(hasObjective) {
            // While an objective is valid, only moving the maximum scores 1.
            bool isMatch = value == count_MoveUnitsMax;
            return new AIParam<int>(value, isMatch ? 1f : 0f, "We have a mission, move all " + count_MoveUnitsMax + " units after battle");
        }

            
        float countryStartCount = countryStart.CountEnemies;
        float countryTargetCount = countryTarget.CountEnemies;
        float countryStartWeakness = _player.currentAI.helper.GetBorderWeakness(countryStart);
        float countryTargetWeakness = _player.currentAI.helper.GetBorderWeakness(countryTarget);
        float countryStartStrength = _player.currentAI.helper.GetEnemyStrength(countryStart);
        float countryTargetStrength = _player.currentAI.helper.GetEnemyStrength(countryTarget);

        if (float.IsNaN(countryStartWeakness))
            countryStartWeakness = 0;

        // Each side gets 5 × enemy count, 5 × border weakness and 10 × enemy strength; for
        // example, start 2, 0.2, 0.3 gives 14 and target 4, 0.5, 0.6 gives 28.5.
        float valueFirst = countryStartCount * 5;
        float valueLast = countryTargetCount * 5;
        valueFirst += countryStartWeakness * 5;
        valueLast += countryTargetWeakness * 5;
        valueFirst += countryStartStrength * 10;
        valueLast += countryTargetStrength * 10;

        // Continuing the example, percentage = 28.5 / 42.5 ≈ 0.67, and with range 1..7 the sweet
        // spot is round(1 + 0.67 × 6) = 5, so a threatened target pulls more units forward.
        float percentage = valueLast / (valueFirst + valueLast);
        int sweetSpot = Mathf.RoundToInt(count_MoveUnitsMin + (percentage * (count_MoveUnitsMax - count_MoveUnitsMin)));
        
        string info = "[" + count_MoveUnitsMin + " to " + count_MoveUnitsMax + "], sweet: " + sweetSpot + ", ";
        // These ratios only show the share of each factor for the info text; the score uses the
        // combined percentage.
        info += "count[5] " + AIDebug.FormatP(countryTargetCount / (countryStartCount + countryTargetCount)) + ", ";
        info += "borderWeak[5] " + AIDebug.FormatP(countryTargetWeakness / (countryStartWeakness + countryTargetWeakness)) + ", ";
        info += "strength[10] " + AIDebug.FormatP(countryTargetStrength / (countryStartStrength + countryTargetStrength)) + ", ";
        info += "total " + AIDebug.FormatP(percentage);

        // Score falls linearly with distance from the sweet spot across the range; value 3 against
        // sweet spot 5 in range 1..7 scores 1 - 2/6 ≈ 0.67.
        float p = Mathf.Abs(value - sweetSpot);
        // When min equals max there is a single option, and it scores 1.
        float antiP = count_MoveUnitsMax > count_MoveUnitsMin ? 1f - (p / (count_MoveUnitsMax - count_MoveUnitsMin)) : 1f;
        
        return new AIParam<int>(value, antiP, info);
    }
}
