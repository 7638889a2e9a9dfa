/*
 * Resolves one attack between two countries. It sets how many units each side loses, records each
 * player's statistics and, for the local player, updates the dice achievements. RollDice sends
 * only the loaded setting to RollDiceLoaded and every other setting to RollDiceOriginal. The
 * original path checks the dice counts and asks AttackProbability for the outcome. It then reads
 * the attacker faces from dice slots 0 to 2 and the defender faces from slots 3 and 4. The loaded
 * path can skip dice for overwhelming blitz attacks and set the losses directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameControlDices
{
    /// <summary>
    /// The test values are negative, and RollDice checks only for loaded, so loaded_test takes the
    /// original path like original does.
    /// </summary>
    public enum eDiceAlgorithm
    {
        original = 1,
        original_test = -1,
        loaded = 2,
        loaded_test = -2
    };

    protected eDiceAlgorithm _algorithm;
    /// <summary>
    /// Fixed layout: slots 0 to 2 are the attacker's dice and slots 3 and 4 the defender's,
    /// matching the offsets used in RollDiceOriginal.
    /// </summary>
    protected Dice[] _dices;

    protected AttackProbability _attackProbability;
    protected DiceDebug _debug;

    //-------------------------------------------------------------------//
    public GameControlDices(int seed)
    {
        // Default
        _algorithm = eDiceAlgorithm.loaded;

        // Init dices values and probability class
        _dices = new Dice[5] { new Dice(), new Dice(), new Dice(), new Dice(), new Dice() };
        _attackProbability = new AttackProbability();

        // Initialize random number generation value for the game
        Dice.Init(seed);
        // The two generators get different seeds so their sequences differ. Dice.Init is static,
        // so creating another instance reseeds the shared dice generator.
        AttackProbability.Init(seed + 1);

        // Only if running in a development build (using the flag) create the debugging class
        if (Platform.isDevelopment)
        {
            _debug = new DiceDebug();
        }

    }

    //-------------------------------------------------------------------//
    public eDiceAlgorithm algorithm
    {
        get { return _algorithm; }
        set { _algorithm = value; }
    }

    //-------------------------------------------------------------------//
    public Dice[] dices
    {
        get { return _dices; }
    }

    //-------------------------------------------------------------------//
    public DiceDebug debug
    {
        get { return _debug; }
    }

    //-------------------------------------------------------------------//
    public virtual bool RollDice(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz)
    {
        if (_algorithm == eDiceAlgorithm.loaded)
            return RollDiceLoaded(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender, isFromBlitz);
        else
            return RollDiceOriginal(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender, isFromBlitz);
    }

    //-------------------------------------------------------------------//
    protected bool RollDiceOriginal(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz)
    {
        // Attacker rolls 1 to 3 dice and must leave one unit behind, while the defender rolls 1 or
        // 2 and may use all its units. For example, an attacker with 3 units may roll at most 2.
        // If any check fails it returns false and nothing is tracked.
        if (diceAttack > 0 && diceAttack <= 3 && diceDefense > 0 && diceDefense <= 2 && diceAttack <= (countryAttack.units - 1) && diceDefense <= (countryDefense.units))
        {
            // Dice for each part of this code
            List<int> dicesAttacker, dicesDefense;

            // Calculate probability of victory
            Outcome result = _attackProbability.DetermineOutcome(GameManager.game.isDevicePlayer, GameManager.game.player, countryAttack, countryDefense, diceAttack,
                ref lossAttacker, diceDefense, ref lossDefender, ref _dices);

            // The faces read below are those in _dices after DetermineOutcome received it by
            // reference.
            dicesAttacker = new List<int>();
            for (int i = 0; i < diceAttack; ++i)
            {
                dicesAttacker.Add(_dices[i].value);
                // Achievements and dice tracking apply only when the attacker is the player on
                // this device.
                if (countryAttack.player == GameManager.game.player && GameManager.game.isDevicePlayer)
                {
                    // Face 0 extends the ones streak and face 5 the sixes streak. Any other face
                    // resets both. For example, faces 0, 0, 3 add two to the ones count and then
                    // reset it to zero.
                    if (dicesAttacker[dicesAttacker.Count - 1] == 0)
                    {
                        // Increment one's achievement.
                        Data.achievements.a_rollOnes4.IncrementAchievement(1, true);
                    }
                    else if (dicesAttacker[dicesAttacker.Count - 1] == 5)
                    {
                        // Increment six's achievement.
                        Data.achievements.a_rollSixes4.IncrementAchievement(1, true);
                    }
                    else
                    {
                        // Reset achievements
                        Data.achievements.a_rollOnes4.SetAchievementValue(0, true);
                        Data.achievements.a_rollSixes4.SetAchievementValue(0, true);
                    }
                    countryAttack.player.TrackDice(new Dice[] { _dices[i] });
                }
            }

            dicesDefense = new List<int>();
            for (int i = 0; i < diceDefense; ++i)
            {
                // Defender faces start at slot 3.
                dicesDefense.Add(_dices[i + 3].value);
                if (countryDefense.player == GameManager.game.player && GameManager.game.isDevicePlayer)
                {
                    if (dicesDefense[dicesDefense.Count - 1] == 0)
                    {
                        // Increment one's achievement.
                        Data.achievements.a_rollOnes4.IncrementAchievement(1, true);
                    }
                    else if (dicesDefense[dicesDefense.Count - 1] == 5)
                    {
                        // Increment six's achievement.
                        Data.achievements.a_rollSixes4.IncrementAchievement(1, true);
                    }
                    else
                    {
                        // Reset achievements
                        Data.achievements.a_rollOnes4.SetAchievementValue(0, true);
                        Data.achievements.a_rollSixes4.SetAchievementValue(0, true);
                    }
                    countryDefense.player.TrackDice(new Dice[] { _dices[i + 3] });
                }
            }

            // Each side's wins equal the opponent's losses.
            countryAttack.player.TrackWon(lossDefender);
            countryAttack.player.TrackLost(lossAttacker);
            countryDefense.player.TrackLost(lossDefender);
            countryDefense.player.TrackWon(lossAttacker);

            // Blitz attacks skip the network sync on every round.
            if (!isFromBlitz)
            {
                NetworkRisk.SyncPlayerTracking(countryAttack.player, countryDefense.player);
            }
            return true;
        }
        return false;
    }

    //-------------------------------------------------------------------//
    protected bool RollDiceLoaded(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz)
    {
        Player p1 = countryAttack.player; // Player to roll loaded dice
        Player p2 = countryDefense.player;

        bool roleLoadedDice = false;

        // Never alter manual attacks, only blitz attacks
        if (isFromBlitz)
        {
            // One unit must stay behind, so it is not counted toward the attack.
            int unitsAttacker = countryAttack.units - 1;
            int unitsDefender = countryDefense.units;

            // This approach has data from simulated battles to determine the threshold number of attackers for they to be guaranteed to win
            // every battle and netting a non-zero amount of attacker losses per battle.
            if (unitsDefender <= 6)
            {
                // Each defender count up to 6 has its own threshold. For example, with 3 defenders
                // the attacker needs at least 13 available units.
                if ((unitsAttacker > 6 && unitsDefender == 1) || (unitsAttacker > 10 && unitsDefender == 2) ||
                    (unitsAttacker > 12 && unitsDefender == 3) || (unitsAttacker > 14 && unitsDefender == 4) ||
                    (unitsAttacker > 17 && unitsDefender == 5) || (unitsAttacker > 19 && unitsDefender == 6))
                {
                    roleLoadedDice = true;
                }
            }
            else
            {
                // Above 6 defenders the threshold is 2.7 times the defenders, rounded. With 7
                // defenders that is 18.9, so 19 attackers are needed.
                if (unitsAttacker >= Mathf.RoundToInt(unitsDefender * 2.7f))
                {
                    roleLoadedDice = true;
                }
            }

            // Only loses + no wins need final losses to be set, otherwise normal dice battle
            if (roleLoadedDice == true)
            {
                // The defender is wiped out in a single step.
                lossDefender = unitsDefender;

                // Finish the competition with less remanining troops
                if (Random.value > 0.002f)
                {
                    // Random here is UnityEngine.Random. About 99.8% of the time the attacker
                    // loses between 0.5 and 1.5 times the defender count, so 4 defenders cost 2 to
                    // 6 units. The rare branch costs 1.5 to 2 times, so 6 to 8 units.
                    lossAttacker = Mathf.RoundToInt(unitsDefender * Random.Range(0.5f, 1.5f));
                }
                else
                {
                    lossAttacker = Mathf.RoundToInt(unitsDefender * Random.Range(1.5f, 2.0f));

                    // Roll 3 dice for better visual feedback
                    diceAttack = 3;
                }

                // Logs only when a simulator instance exists.
                if (DiceRollSimulator.Instance != null)
                    DiceRollSimulator.Instance.Log("Attackers guaranteed win. Remaining attackers: " + countryAttack.units);
            }
        }

        // This is true exactly when no loaded result was chosen: manual attacks and blitz attacks
        // below the threshold get a real roll.
        if (isFromBlitz == false || (isFromBlitz == true && roleLoadedDice == false))
        {
            // Original
            return RollDiceOriginal(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender, isFromBlitz);
        }

        // The loaded path records wins and losses the same way. It tracks no dice faces, touches
        // no achievements and does not sync.
        countryAttack.player.TrackWon(lossDefender);
        countryAttack.player.TrackLost(lossAttacker);
        countryDefense.player.TrackLost(lossDefender);
        countryDefense.player.TrackWon(lossAttacker);

        return true;
    }
}
