/*
 * Runs one attack step of the AI's turn as a coroutine, together with the scoring callbacks it
 * hands to helper.GetChoice. GetSourceCountry rates each launch point, ShouldAttack rates
 * attacking against holding back, GetTargetCountry rates each enemy neighbour of the source, and
 * GetMoveUnitsAmount rates each unit count to move in after a win. A still-valid objective forces
 * its own source, target and full move, and makes ShouldAttack say yes once the odds reach its
 * threshold; otherwise the weights depend on the AI's focus, with a random score when no focus
 * matches. After a blitz, OnConfirmUnitsIfWin applies the move and sends it through NetworkRisk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZombieHumanAIAttack : AIAttack
{
    public ZombieHumanAIAttack(Player player) : base(player)
    {
    }

    /// <summary>
    /// Each run makes at most one blitz. Most paths end with NextAction. A game over ends with
    /// StopAction instead, and the step ends silently if the AI stopped being active during the
    /// wait.
    /// </summary>
    public override IEnumerator ExecuteAction()
    {
        _player.currentAI.objectives.TryNewObjective();

        // This is captured before any choice is made, because the callbacks below may cancel the
        // objective through CheckObjectiveCancellation; the check at 117 relies on that earlier
        // state.
        bool isObjectivePreviouslyAvailable = _player.currentAI.objectives.HasValidObjective();

        Country countryStart;
        // The candidates are whatever GetCountries(_player, 2) returns, each scored by
        // GetSourceCountry. The returned flag gates the attack at 107 together with shouldAttack.
        bool isCountryStart = _player.currentAI.helper.GetChoice<Country>(out countryStart, "From which country should we attack", new AIHelper.dGetValueCall<Country>(this.GetSourceCountry), _player.currentAI.helper.GetCountries(_player, 2));
        // ShouldAttack receives the chosen source as args[0] and scores both true and false.
        bool shouldAttack = _player.currentAI.helper.GetChoice<bool>("Should we attack", new object[]
        {
            countryStart
        }, new AIHelper.dGetValueCall<bool>(this.ShouldAttack), new bool[]
        {
            true,
            false
        });

        if (shouldAttack && isCountryStart)
        {
            Country countryTarget;
            // Only the source's Enemies are offered, and GetTargetCountry gets the source as
            // args[0].
            bool isPossible = _player.currentAI.helper.GetChoice<Country>(out countryTarget, "Which country should we attack", new object[]
            {
            countryStart
            }, new AIHelper.dGetValueCall<Country>(this.GetTargetCountry), countryStart.Enemies);

            bool isDesperate = _player.currentAI.helper.GetDesperateMode();

            // The step ends through NextAction without calling GameManager.game.Next, unlike the
            // fall-through at the end, so the turn stays in the attack phase.
            if (isObjectivePreviouslyAvailable && !isPossible)
            {
                Debug.Log("An objective got canceled previously, see if we should attack again");
                _player.currentAI.NextAction();
                yield break;
            }
            else if (((isPossible && countryTarget != null)) || (isDesperate && countryTarget != null))
            {
                int min = 1;
                // The move range is 1 to units - 1, which leaves at least one unit on the source.
                // A source with 1 or 2 units gives min = max = 1.
                int max = Mathf.Max(min, countryStart.units - 1);
                object[] args = new object[]{
                    min,
                    max,
                    countryStart,
                    countryTarget
                };
                // The args order (min, max, source, target) must match the casts at the top of
                // GetMoveUnitsAmount. The count is chosen before the blitz because it is passed
                // into Blitz.
                int count_MoveUnitsIfSuccess = _player.currentAI.helper.GetChoice<int>("How many units to move if we win?", args, new AIHelper.dGetValueCall<int>(this.GetMoveUnitsAmount), _player.currentAI.helper.GetIterativeArray(min, max));


                // _lastCountries holds each attacked target only once.
                if (!this._lastCountries.Contains(countryTarget))
                {
                    this._lastCountries.Add(countryTarget);
                }
                UIManager.game.action.TriggerSelection(true, new Country[]
                {
                    countryStart,
                    countryTarget
                });
                // During this wait the AI may stop. The blitz therefore runs only if isStillActive
                // is still true; otherwise the coroutine ends without calling NextAction.
                yield return new WaitForSeconds(this._player.currentAI.time.GetBeforeActionTime());
                if (this._player.currentAI.isStillActive)
                {
                    Country.activeCountries = new Country[]
                    {
                        countryStart,
                        countryTarget
                    };
                    Vector3 centerVector2 = countryStart.position;
                    Vector3 centerVector = countryTarget.position;
                    // The effect is centred halfway between the two countries: start + (target -
                    // start) / 2.
                    UIManager.game.action.TriggerExplosion(true, centerVector2 + (centerVector - centerVector2) / 2f, this._player.color, false);

                    Player playerToAttack = countryTarget.player;
                    // isStillActive is checked again right before the blitz. OnConfirmUnitsIfWin
                    // is the callback that applies count_MoveUnitsIfSuccess.
                    if (_player.currentAI.isStillActive && GameManager.game.Blitz(countryStart, countryTarget, new GameUnits.DOnConfirmUnits(OnConfirmUnitsIfWin), count_MoveUnitsIfSuccess))
                    {
                        // A game over stops the AI instead of moving on to the next action.
                        if (GameManager.CheckGameOver())
                        {
                            this._player.currentAI.StopAction();
                            yield break;
                        }
                        UIManager.game.OnUpdateState();
                    }
                    else if (_player.currentAI.isStillActive)
                    {
                        // A false result while the AI is active refreshes the network state and
                        // cancels the current objective. The next step then starts again with
                        // TryNewObjective.
                        NetworkRisk.RefreshState();
                        _player.currentAI.objectives.CancelObjective();
                    }
                    UIManager.game.announcement.CheckQueue();
                    this._player.currentAI.NextAction();
                }
                yield break;
            }
        }
        // Nothing possible is left
        yield return new WaitForSeconds(this._player.currentAI.time.GetNextPhaseTime());
        if (this._player.currentAI.isStillActive)
        {
            // The phase advances only while the AI is still active, but NextAction runs either
            // way.
            GameManager.game.Next(false);
        }
        this._player.currentAI.NextAction();
        yield break;
    }

    /// <summary>
    /// Scores the option doAttack for the source in args[0]. Most returns give the yes option a
    /// weight and the no option its complement; the forced cases use 1 and 0.
    /// </summary>
    protected override AIParam<bool> ShouldAttack(bool doAttack, params object[] args)
    {
        Country country = (Country)args[0];

        // Every other player counts as an enemy here, whether or not they border the source.
        List<Player> enemies = new List<Player>();
        foreach (Player player in GameManager.players)
        {
            if (player != this._player)
            {
                enemies.Add(player);
            }
        }

        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(_player);
        float continentLossChance = _player.currentAI.helper.GetChanceContinentLoss(_player);
        float attackDefeatPlayerChance = _player.currentAI.helper.GetChanceDefeatPlayer(enemies.ToArray());
        bool isDesperateMode = _player.currentAI.helper.GetDesperateMode();

        float battleSuccess = 0f;
        float superCards = 0f;
        float superContinent = 0f;
        // With a null source the three battle factors stay 0, so the check at 246 refuses the
        // attack unless desperate mode is on.
        if (country != null)
        {
            battleSuccess = _player.currentAI.helper.GetBattleSuccessMax(country);
            superCards = _player.currentAI.goals.GetCardsSuperiorGoal(country.units - 1, country, country.Enemies);
            superContinent = _player.currentAI.goals.GetContinentSuperiorGoal(country.units - 1, country, country.Enemies);
        }

        float minimumBattleSuccess = 0.5f;
        // The threshold drops from 0.5 to 0.4 when countriesConquered is empty, in desperate mode,
        // or while the current objective is unfinished.
        if (_player.countriesConquered.Count == 0 || isDesperateMode || (_player.currentAI.objectives.current != null && !_player.currentAI.objectives.current.IsFinished()))
        {
            minimumBattleSuccess = 0.4f;
        }

        string description = string.Empty;
        AIDebug.DebugFormat(ref description, "ContinentOwnership", continentOwnership, false);
        AIDebug.DebugFormat(ref description, "ContinentLossChance", continentLossChance, false);
        AIDebug.DebugFormat(ref description, "BattleDefeatAPlayer", attackDefeatPlayerChance, false);
        AIDebug.DebugFormat(ref description, "BattleSuccess", battleSuccess, battleSuccess >= minimumBattleSuccess);
        AIDebug.DebugFormat(ref description, "superCards", superCards, superCards > 0.5f);
        AIDebug.DebugFormat(ref description, "superConinent", superContinent, superContinent > 0.5f);
        AIDebug.DebugFormat(ref description, "desperateMode", isDesperateMode ? 1f : 0f, isDesperateMode);
        AIDebug.DebugFormat(ref description, "conquered?", _player.countriesConquered.Count, _player.countriesConquered.Count == 0);

        // Special case: we have a mission that requires us to attack
        if (_player.currentAI.objectives.HasValidObjective() && battleSuccess >= minimumBattleSuccess)
        {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, new object[]
            {
                "We have a mission, so yes attack: " + description
            });
        }
        // Special case: we haven't conquered any country yet
        if (_player.countriesConquered.Count == 0 && battleSuccess >= 0.35f)
        {
            // The threshold is already 0.4 here because countriesConquered is empty. Any success
            // from 0.35 up is set to exactly 0.4, so 0.37 passes the check below while 0.8 is
            // lowered to 0.4.
            battleSuccess = minimumBattleSuccess;
        }

        // The attack is refused only when all three hold: low odds, a goal average below 0.4, and
        // no desperate mode. For example, superCards 0.6 and superContinent 0.3 average 0.45,
        // which keeps a poor-odds attack under consideration.
        if (battleSuccess < minimumBattleSuccess && (superCards + superContinent) / 2f < 0.4f && !isDesperateMode)
        {
            return new AIParam<bool>(doAttack, doAttack ? 0f : 1f, new object[]
            {
                "Hardly any success from '" + ((!(country == null)) ? country.name : "null") + "' with battle Success: " + AIDebug.FormatP(battleSuccess) + " / " + AIDebug.FormatP(minimumBattleSuccess) + " : " + description
            });
        }

        // Special case: we have less than 2 + '5%' (desperate mode)
        int minimumCountries;
        // The refusal above is skipped in desperate mode, so a desperate AI reaches this check
        // even with low odds.
        if (_player.currentAI.helper.GetDesperateMode(out minimumCountries))
        {
            return new AIParam<bool>(doAttack, doAttack ? 1f : 0f, new object[]
            {
                "Desperate mode: " + _player.countriesOwn.Length + "x below " + minimumCountries + "x [2 + " + AIDebug.FormatP(battleSuccess) + " x 8]. Wiser to attack to expand shrinking countries"
            });
        }

        // Normal case:
        // Attack Commands: 50cards, 50superiority, 5continentOwnership, 2continentLossChance, 30battleSuccess, 10defeatAPlayer
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // The goal scores weigh heavily against the divisor. superCards = superContinent = 0.5
            // alone gives 50 / 37 ≈ 1.35, so yes can exceed 1 and no can drop below 0. With only
            // battleSuccess 0.6 nonzero, yes scores 18 / 37 ≈ 0.49 and no scores 0.51.
            float totalPercent = (50f * superCards + 50f * superContinent + 5f * continentOwnership + 2f * continentLossChance + 30f * battleSuccess + 10f * attackDefeatPlayerChance) / 37f;
            return new AIParam<bool>(doAttack, doAttack ? totalPercent : (1f - totalPercent), new object[]
            {
                description
            });
        }

        // Continent Commands: 50cards, 50superiority, 25continentOwnership, 5continentLossChance, 10battleSuccess, 5defeatAPlayer
        if (_player.currentAI.focus == AI.Focus.continents)
        {
            // Battle odds count less under this focus: battleSuccess 0.6 alone gives 6 / 35 ≈ 0.17
            // for yes and 0.83 for no.
            float totalPercent = (50f * superCards + 50f * superContinent + 25f * continentOwnership + 5f * continentLossChance + 10f * battleSuccess + 5f * attackDefeatPlayerChance) / 35f;
            return new AIParam<bool>(doAttack, doAttack ? totalPercent : (1f - totalPercent), new object[]
            {
                description
            });
        }

        // Defensive Commands: 50cards, 50superiority, 5continentOwnership, 5continentLossChance, 20battleSuccess, 2defeatAPlayer
        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            // battleSuccess 0.6 alone gives 12 / 30 = 0.4 for yes.
            float totalPercent = (50f * superCards + 50f * superContinent + 5f * continentOwnership + 5f * continentLossChance + 20f * battleSuccess + 2f * attackDefeatPlayerChance) / 30f;
            return new AIParam<bool>(doAttack, doAttack ? totalPercent : (1f - totalPercent), new object[]
            {
                description
            });
        }

        // PlayerFriendly Commands: 50cards, 50superiority, 5continentOwnership, 5continentLossChance, 15battleSuccess, 15human%, 2defeatAPlayer
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // Neighbours are counted once per border. An enemy country touching two of the listed
            // countries therefore counts twice in both totals.
            int countPlayerEnemies = 0;
            int countPlayerTotal = 0;
            Country[] countries2 = _player.currentAI.helper.GetCountries(_player, 2);
            foreach (Country country2 in countries2)
            {
                foreach (Country country3 in country2.links)
                {
                    if (country3.player != this._player)
                    {
                        if (!country3.player.isAi)
                        {
                            countPlayerEnemies++;
                        }
                        countPlayerTotal++;
                    }
                }
            }
            // This is the bot-owned share of enemy neighbours. If 3 of 4 are human-owned, it is
            // 0.25, which lowers the yes score.
            float enemiesHumanPercent = 1f - (float)countPlayerEnemies / (float)countPlayerTotal;
            float totalPercent = (50f * superCards + 50f * superContinent + 5f * continentOwnership + 5f * continentLossChance + 15f * battleSuccess + 15f * enemiesHumanPercent + 2f * attackDefeatPlayerChance) / 40f;
            return new AIParam<bool>(doAttack, doAttack ? totalPercent : (1f - totalPercent), new object[]{description + ", EnemiesAreBots " + AIDebug.FormatP(enemiesHumanPercent)});
        }

        // Default: Random
        return new AIParam<bool>(doAttack, UnityEngine.Random.value, new object[0]);
    }

    /// <summary>
    /// Scores one of our countries as a launch point. Countries removed by the filters score 0, and
    /// the focus-weighted scores are floored at 0.01 by Mathf.Max.
    /// </summary>
    protected override AIParam<Country> GetSourceCountry(Country country, params object[] args)
    {
        List<Country> enemies = new List<Country>();
        foreach (Country link in country.links)
        {
            if (link.player != this._player)
            {
                enemies.Add(link);
            }
        }
        // A country with no enemy neighbour can't launch an attack.
        if (enemies.Count == 0)
        {
            return new AIParam<Country>(country, 0f, new object[]
            {
                "There are no enemies to attack"
            });
        }

        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float continentLossChance = _player.currentAI.helper.GetChanceContinentLoss(country);
        float takeOverPlayerChance = _player.currentAI.helper.GetChanceDefeatPlayer(country.links.ToArray());
        float battleSuccess = _player.currentAI.helper.GetBattleSuccessMax(country);
        float enemiesThreat = _player.currentAI.helper.GetEnemyStrength(country);
        float attackHumans = _player.currentAI.helper.GetAttackHumans(country);
        float superCards = _player.currentAI.goals.GetCardsSuperiorGoal(country.units - 1, country, country.Enemies);
        float superContinent = _player.currentAI.goals.GetContinentSuperiorGoal(country.units - 1, country, country.Enemies);
        bool isDesperateMode = _player.currentAI.helper.GetDesperateMode();
        float stealContinentBonus = _player.currentAI.helper.GetStealContinentBonus(country);

        string description = string.Empty;
        AIDebug.DebugFormat(ref description, "BattleSuccess", battleSuccess, battleSuccess > 0.5f);
        AIDebug.DebugFormat(ref description, "stealConti", stealContinentBonus, stealContinentBonus > 0.5f);
        AIDebug.DebugFormat(ref description, "superCards", superCards, superCards > 0.5f);
        AIDebug.DebugFormat(ref description, "superConti", superContinent, superContinent > 0.5f);
        AIDebug.DebugFormat(ref description, "ContinentOwn", continentOwnership, continentOwnership > 0.5f);
        AIDebug.DebugFormat(ref description, "ContinentLoss?", continentLossChance, false);
        AIDebug.DebugFormat(ref description, "BattleTakeOverPlayer?", takeOverPlayerChance, false);
        AIDebug.DebugFormat(ref description, "EnemiesThread", enemiesThreat, enemiesThreat > 0.5f);
        AIDebug.DebugFormat(ref description, "AttackHuman", attackHumans, attackHumans > 0.5f);
        AIDebug.DebugFormat(ref description, "isDesperate", isDesperateMode ? 1f : 0f, isDesperateMode);
        AIDebug.DebugFormat(ref description, "countriesConquered", _player.countriesConquered.Count, false);

        // Special case: we have a mission that requires us to attack
        if (_player.currentAI.objectives.HasValidObjective())
        {
            // The cancellation check gets three inputs: whether this country is the objective's
            // start, the odds, and a 0.4 threshold. HasValidObjective is read again afterwards, so
            // a cancellation here lets the country fall through to normal scoring.
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackStartFrom() == country, battleSuccess, 0.4f);
        }
        if (_player.currentAI.objectives.HasValidObjective())
        {
            Country attackFrom = _player.currentAI.objectives.current.GetAttackStartFrom();
            bool isAttackFrom = attackFrom == country;
            // Only the objective's own start scores 1, and every other country scores 0.
            return new AIParam<Country>(country, isAttackFrom ? 1f : 0f, new object[]
            {
                "We have a mission, start attacking from " + attackFrom.name
            });
        }

        // Desperate mode skips all three filters below, so even poor odds reach the weighted
        // scores.
        if (!isDesperateMode)
        {
            // Special case; enemy threat of destroying our country is too big
            if (enemiesThreat >= 0.6f && !isDesperateMode && _player.countriesConquered.Count > 0)
            {
                if (!(_player.countriesConquered.Count == 0 && battleSuccess > 0.6f))
                {
                    return new AIParam<Country>(country, 0f, new object[]
                    {
            "To threatening <color=#ff0000>" + AIDebug.FormatP(enemiesThreat) + "</color>. " + description
                    });
                }
            }

            // Special case; we haven't conquered any country yet, lets try to take over a country
            if (battleSuccess >= 0.35f && _player.countriesConquered.Count == 0)
            {
                // Any value from 0.35 up, including higher ones such as 0.8, becomes 0.45, which
                // just clears the ≤ 0.4 cut below. The factor listing in description is replaced.
                description = "We haven't conquered yet, lets try taking over a country";
                battleSuccess = 0.45f;
            }

            // Special case; our battle success is too low
            if (battleSuccess <= 0.4f)
            {
                return new AIParam<Country>(country, 0f, new object[]
                {
                "Not a great chance on winning a battle with " + AIDebug.FormatP(battleSuccess) + ". " + description
                });
            }
        }

        // Attack Commands: 50cards, 50superiority, 10humanBots, 10countryOwnership, 5continentLoss, 20defeatAPlayer, 50battleSuccess, 15enemiesThreat,  +75percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // Example: battleSuccess 0.7, enemiesThreat 0.5 and all else 0 gives 35 - 7.5 = 27.5.
            // The 0.01 floor only matters when the threat outweighs the rest.
            return new AIParam<Country>(country, Mathf.Max(0.01f, 50f * superCards + 50f * superContinent + 10f * attackHumans + 10f * continentOwnership + 5f * continentLossChance + 20f * takeOverPlayerChance + 50f * battleSuccess - 15f * enemiesThreat + 75f * stealContinentBonus), new object[]
            {
                description
            });
        }

        // Continents Commands: 50cards, 50superiority, 2humanBots, 20countryOwnership, 20continentLoss, 2defeatAPlayer, 20battleSuccess, 15enemiesThreat, +60percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.continents)
        {
            return new AIParam<Country>(country, Mathf.Max(0.01f, 50f * superCards + 50f * superContinent + 2f * attackHumans + 20f * continentOwnership + 20f * continentLossChance + 2f * takeOverPlayerChance + 20f * battleSuccess - 15f * enemiesThreat + 60f * stealContinentBonus), new object[]
            {
                description
            });
        }

        // Defensive Commands: 50cards, 50superiority, 10countryOwnership, 20continentLoss, 2defeatAPlayer, 10battleSuccess, 20enemiesThreat, +60percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country, Mathf.Max(0.01f, 50f * superCards + 50f * superContinent + 10f * continentOwnership + 20f * continentLossChance + 2f * takeOverPlayerChance + 10f * battleSuccess - 20f * enemiesThreat + 60f * stealContinentBonus), new object[]
            {
                description
            });
        }

        // PlayerFriendly Commands: 50cards, 50superiority, 20countryOwnership, 5continentLoss, 5defeatAPlayer, 10battleSuccess, 10enemiesThreat, 20humanPlayer
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            int countPlayerEnemies = 0;
            int countPlayerTotal = 0;
            // countPlayerTotal is at least 1 here, because the early return at 334 already
            // rejected countries without enemy neighbours.
            foreach (Country country2 in country.links)
            {
                if (country2.player != _player)
                {
                    if (!country2.player.isAi)
                    {
                        countPlayerEnemies++;
                    }
                    countPlayerTotal++;
                }
            }
            // This is the human-owned share of enemy neighbours, and a full share costs 20 points.
            // For example, 1 human of 2 enemies costs 10.
            float countryEnemiesHumans = (float)countPlayerEnemies / (float)countPlayerTotal;
            return new AIParam<Country>(country, Mathf.Max(0.01f, 50f * superCards + 50f * superContinent + 20f * continentOwnership + 5f * continentLossChance + 5f * takeOverPlayerChance + 10f * battleSuccess - 10f * enemiesThreat - 20f * countryEnemiesHumans), new object[]{
                description + ", HumanPlayer: " + AIDebug.FormatP(countryEnemiesHumans)
            });
        }

        // Default: Random
        return new AIParam<Country>(country, UnityEngine.Random.value, new object[0]);
    }

    /// <summary>
    /// Scores one enemy neighbour of the source in args[0]. Unlike GetSourceCountry, the weighted
    /// scores have no floor and can go negative.
    /// </summary>
    protected override AIParam<Country> GetTargetCountry(Country country, params object[] args)
    {
        if (country.player == _player)
        {
            return new AIParam<Country>(country, 0f, new object[]
            {
                "Error: Can't attack own country"
            });
        }
        if (args.Length == 0)
        {
            return new AIParam<Country>(country, 0f, new object[]
            {
                "Error: No correct argument"
            });
        }

        Country countryStart = (Country)args[0];
        float continentOwnership = this._player.currentAI.helper.GetContinentOwnership(country.continent, this._player);
        float defeatChance = this._player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float battleSuccess = this._player.currentAI.helper.GetBattleSuccess(countryStart, country);
        float attackHumans = this._player.currentAI.helper.GetAttackHumans(countryStart, country);

        // Zero odds reject the target outright, before any objective handling.
        if (battleSuccess == 0f)
        {
            return new AIParam<Country>(country, 0f, new object[]
            {
                "Error: No Battle Success"
            });
        }
        float stealContinentBonus = _player.currentAI.helper.GetStealContinentBonus(countryStart, country);

        string description = string.Empty;
        AIDebug.DebugFormat(ref description, "continent_isMine", continentOwnership, false);
        AIDebug.DebugFormat(ref description, "battle_defeatPlayer", defeatChance, defeatChance > 0.5f);
        AIDebug.DebugFormat(ref description, "battle_success", battleSuccess, battleSuccess > 0.5f);
        AIDebug.DebugFormat(ref description, "AttackHuman", attackHumans, attackHumans > 0.5f);
        AIDebug.DebugFormat(ref description, "steal_continentBonus", stealContinentBonus, stealContinentBonus > 0.5f);

        if (_player.currentAI.objectives.HasValidObjective())
        {
            // Uses the same cancel-then-recheck pattern as GetSourceCountry, keyed on
            // GetAttackNext from this source.
            _player.currentAI.objectives.CheckObjectiveCancellation(_player.currentAI.objectives.current.GetAttackNext(countryStart) == country, battleSuccess, 0.4f);
        }
        if (_player.currentAI.objectives.HasValidObjective())
        {
            Country attackAt = _player.currentAI.objectives.current.GetAttackNext(countryStart);
            bool isAttackAt = attackAt == country;
            return new AIParam<Country>(country, isAttackAt ? 1f : 0f, new object[]
            {
                "We have a mission, attack at [" + attackAt.name + "]" + country.name + ": " + description
            });
        }

        // Special case: we haven't conquered any country yet
        if (_player.countriesConquered.Count == 0 && battleSuccess >= 0.35f)
        {
            // Any value from 0.35 up becomes exactly 0.4, which passes the < 0.4 cut below.
            battleSuccess = 0.4f;
        }

        if (battleSuccess < 0.4f)
        {
            return new AIParam<Country>(country, 0f, new object[]
            {
                "Cancel: No great battle success " + AIDebug.FormatP(battleSuccess)
            });
        }

        // Total: 5attackHumans, 5continentOwnership, 5defeatChance, 20battleSuccess, +35percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // The - 5 * (1 - battleSuccess) term penalises risk. battleSuccess 0.8 alone gives 16
            // - 1 = 15.
            return new AIParam<Country>(country, 5f * attackHumans + 5f * continentOwnership + 5f * defeatChance + 20f * battleSuccess - 5f * (1f - battleSuccess) + 35f * stealContinentBonus, new object[]
            {
                description
            });
        }

        // Defensive: 5attackHumans, 20continentOwnership, 5defeatChance, 10battleSuccess, +35percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country, 5f * attackHumans + 20f * continentOwnership + 5f * defeatChance + 10f * battleSuccess - 5f * (1f - battleSuccess) + 35f * stealContinentBonus, new object[]
            {
                description
            });
        }

        // Continents: 20continentOwnership, 5defeatChance, 10battleSuccess, +35percentageStealContinentBonus
        if (_player.currentAI.focus == AI.Focus.continents)
        {
            return new AIParam<Country>(country, 20f * continentOwnership + 5f * defeatChance + 10f * battleSuccess - 2f * (1f - battleSuccess) + 35f * stealContinentBonus, new object[]
            {
                description
            });
        }

        // PlayerFriendly Commands: 5continentOwnership, 5defeatAPlayer, 10battleSuccess, 10HumanPlayer
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // A human-owned target loses 10 points, steering this focus toward bot-owned targets.
            float humanPlayer = country.player.isAi ? 0f : 1f;
            return new AIParam<Country>(country, 5f * continentOwnership + 5f * defeatChance + 10f * battleSuccess - 10f * humanPlayer - 2f * (1f - battleSuccess), new object[]
            {
                description
            });
        }

        // Default: Random
        return new AIParam<Country>(country, UnityEngine.Random.value, new object[]
        {
            description
        });
    }

    /// <summary>
    /// Scores one candidate count value in [min, max] for the units moved in after a win, peaking
    /// at a sweet spot derived from both countries.
    /// </summary>
    protected override AIParam<int> GetMoveUnitsAmount(int value, params object[] args)
    {
        float minimum = (int)args[0];
        float maximum = (int)args[1];
        Country countryStart = (Country)args[2];
        Country countryTarget = (Country)args[3];

        if (_player.currentAI.objectives.HasValidObjective())
        {
            // Under an objective only the full move scores 1.
            bool isMaximum = value == maximum;
            return new AIParam<int>(value, isMaximum ? 1f : 0f, new object[]
            {
                "We have a mission, move all " + maximum + " units after battle"
            });
        }

        // The Target-named figures are read from countryStart and the Start-named ones from
        // countryTarget. percentMovement below is therefore the countryTarget side's share of the
        // total.
        float countEnemiesOfTarget = countryStart.CountEnemies;
        float countEnemiesOfStart = countryTarget.CountEnemies;
        float borderWeaknessTarget = _player.currentAI.helper.GetBorderWeakness(countryStart);
        float borderWeaknessStart = _player.currentAI.helper.GetBorderWeakness(countryTarget);
        float strengthOfTarget = _player.currentAI.helper.GetEnemyStrength(countryStart);
        float strengthOfStart = _player.currentAI.helper.GetEnemyStrength(countryTarget);

        // Only this factor has NaN replaced by 0; the other figures go into the sums as returned.
        if (float.IsNaN(borderWeaknessTarget))
        {
            borderWeaknessTarget = 0f;
        }

        // five times count enemies
        float percentTarget = countEnemiesOfTarget * 5f;
        float percentStart = countEnemiesOfStart * 5f;

        // five times border weaknesses
        percentTarget += borderWeaknessTarget * 5f;
        percentStart += borderWeaknessStart * 5f;

        // 10 times enemy strength
        percentTarget += strengthOfTarget * 10f;
        percentStart += strengthOfStart * 10f;

        // Example: min 1, max 9, percentTarget 10 and percentStart 30 give 30 / 40 = 0.75, so
        // sweet = round(1 + 0.75 * 8) = 7.
        float percentMovement = percentStart / (percentTarget + percentStart);
        int sweet = Mathf.RoundToInt(minimum + percentMovement * (maximum - minimum));

        string description = "[" + minimum + " to " + maximum + "], sweet: " + sweet + ", ";
        description += "count[5] " + AIDebug.FormatP(countEnemiesOfStart / (countEnemiesOfTarget + countEnemiesOfStart)) + ", ";
        description += "borderWeak[5] " + AIDebug.FormatP(borderWeaknessStart / (borderWeaknessTarget + borderWeaknessStart)) + ", ";
        description += "strength[10] " + AIDebug.FormatP(strengthOfStart / (strengthOfTarget + strengthOfStart)) + ", ";
        description += "total " + AIDebug.FormatP(percentMovement);

        // With sweet 7 over [1, 9], value 5 scores 1 - 2/8 = 0.75 and value 1 scores 1 - 6/8 =
        // 0.25.
        float progress = Mathf.Abs(value - sweet);
        // Linear falloff from the sweet spot; when min equals max the only option scores 1.
        float percent = maximum > minimum ? 1f - progress / (maximum - minimum) : 1f;

        return new AIParam<int>(value, percent, new object[]
        {
            description
        });
    }

    /// <summary>
    /// Blitz calls this callback. It sets countries[1] to exactly countUnits and takes that many
    /// from countries[0]. It then sends the attack with the players and amounts read from
    /// UIManager.game.units.GetArguments, and refreshes the network and UI state.
    /// </summary>
    private void OnConfirmUnitsIfWin(int countUnits, Country[] countries, bool isAutoExecute)
	{
        countries[1].units = countUnits;
        countries[0].units -= countUnits;
        int[] amountArray;
        Player[] players;
        UIManager.game.units.GetArguments(out players, out amountArray);

        NetworkRisk.Attack(countries[0], countries[1], players[0], players[1], amountArray[0], amountArray[1]);
        NetworkRisk.RefreshState();
        UIManager.game.OnUpdateState();
	}
}
