/*
 * Resolves dice for attacks. It owns five reusable Die objects, with 0 to 2 for the attacker and 3
 * and 4 for the defender, and an AttackProbability helper seeded one above the dice. RollDice
 * sends the opening round of a blitz to RollDiceInitialBlitz, which can settle an overwhelming
 * attack in one step; every other roll uses RollDiceOriginal, which checks the dice counts, lets
 * AttackProbability fill the losses and dice values, then updates achievements and per-player
 * statistics.
 */
using UnityEngine;

public class GameControlDice
{
	public enum eDiceAlgorithm
	{
		original = 1,
		original_test = -1,
		loaded = 2,
		loaded_test = -2
	}

	protected bool _isSimulator;
	protected eDiceAlgorithm _algorithm;
	protected Die[] _dice;
	protected AttackProbability _attackProbability;
	protected DiceDebug _debug;

	public GameControlDice(int seed)
	{
		// New instances start with the loaded algorithm.
		_algorithm = eDiceAlgorithm.loaded;
		_dice = new Die[5] { new Die(), new Die(), new Die(), new Die(), new Die() };
		_attackProbability = new AttackProbability();
		Die.Init(seed);
		AttackProbability.Init(seed + 1);
		// The debug helper exists only in development builds; otherwise debug returns null.
		if (Platform.isDevelopment)
		{
			_debug = new DiceDebug();
		}
	}

	public bool isSimulator
	{
		get
		{
			return _isSimulator;
		}
		set
		{
			_isSimulator = value;
		}
	}

	public eDiceAlgorithm algorithm
	{
		get
		{
			return _algorithm;
		}
		set
		{
			_algorithm = value;
		}
	}

	public Die[] dice
	{
		get
		{
			return _dice;
		}
	}

	public DiceDebug debug
	{
		get
		{
			return _debug;
		}
	}

	public virtual bool RollDice(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz, int blitzRound = -1)
	{
		// Only round 0 of a blitz can be settled in one step; later rounds and normal attacks roll
		// one round at a time.
		if (isFromBlitz && blitzRound == 0)
		{
			return RollDiceInitialBlitz(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender);
		}
		return RollDiceOriginal(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender, isFromBlitz);
	}

	protected bool RollDiceOriginal(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz)
	{
		// Attacker rolls 1 to 3 dice and must leave one unit behind, so 3 units allow at most 2
		// dice; defender rolls 1 or 2 and no more than its units. Invalid counts return false and
		// leave the losses unchanged.
		if (diceAttack > 0 && diceAttack <= 3 && diceDefense > 0 && diceDefense <= 2 && diceAttack <= countryAttack.units - 1 && diceDefense <= countryDefense.units)
		{
			Outcome outcome = _attackProbability.DetermineOutcomeBattleRound(GameManager.game.isDevicePlayer, GameManager.game.player, countryAttack, countryDefense, diceAttack, ref lossAttacker, diceDefense, ref lossDefender, ref _dice, false);
			System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
			for (int i = 0; i < diceAttack; i++)
			{
				// For the device's own player, a die value of 0 adds to the a_rollOnes4 counter, 5
				// adds to a_rollSixes4, and any other value resets both.
				list.Add(_dice[i].value);
				if (countryAttack.player == GameManager.game.player && GameManager.game.isDevicePlayer)
				{
					if (list[list.Count - 1] == 0)
					{
						Data.achievements.a_rollOnes4.IncrementAchievement(1, true);
					}
					else
					{
						if (list[list.Count - 1] == 5)
						{
							Data.achievements.a_rollSixes4.IncrementAchievement(1, true);
						}
						else
						{
							Data.achievements.a_rollOnes4.SetAchievementValue(0, true, true);
							Data.achievements.a_rollSixes4.SetAchievementValue(0, true, true);
						}
					}
					countryAttack.player.TrackDice(new Die[] { _dice[i]});
				}
			}
			
			System.Collections.Generic.List<int> list2 = new System.Collections.Generic.List<int>();
			for (int j = 0; j < diceDefense; j++)
			{
				// Defender values are read from _dice[3] onward, matching where the outcome places
				// the defence dice.
				list2.Add(_dice[j + 3].value);
				if (countryDefense.player == GameManager.game.player && GameManager.game.isDevicePlayer)
				{
					if (list2[list2.Count - 1] == 0)
					{
						Data.achievements.a_rollOnes4.IncrementAchievement(1, true);
					}
					else
					{
						if (list2[list2.Count - 1] == 5)
						{
							Data.achievements.a_rollSixes4.IncrementAchievement(1, true);
						}
						else
						{
							Data.achievements.a_rollOnes4.SetAchievementValue(0, true, true);
							Data.achievements.a_rollSixes4.SetAchievementValue(0, true, true);
						}
					}
					countryDefense.player.TrackDice(new Die[] { _dice[j + 3 ] });
				}
			}
			countryAttack.player.TrackWon(lossDefender);
			countryAttack.player.TrackLost(lossAttacker);
			countryDefense.player.TrackLost(lossDefender);
			countryDefense.player.TrackWon(lossAttacker);
			// Blitz rounds skip the per-round tracking sync.
			if (!isFromBlitz)
			{
				NetworkRisk.SyncPlayerTracking(countryAttack.player, countryDefense.player);
			}
			return true;
		}
		return false;
	}

	protected bool RollDiceInitialBlitz(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender)
	{
		bool randomFail = false;
		// One unit must stay home, so only units - 1 can attack.
		int unitsAttack = countryAttack.units - 1;
		int unitsDefend = countryDefense.units;
		// Up to 6 defenders, fixed attacker thresholds decide an overwhelming attack; above that
		// the attacker needs about 2.8 times the defenders, so 8 defenders need RoundToInt(22.4) =
		// 22 attackers.
		if (unitsDefend <= 6)
		{
			if (unitsAttack >= 6 && unitsDefend == 1 || (unitsAttack >= 10 && unitsDefend == 2 || (unitsAttack >= 12 && unitsDefend == 3 || (unitsAttack >= 14 && unitsDefend == 4 || (unitsAttack >= 17 && unitsDefend == 5 || unitsAttack >= 19 && unitsDefend == 6)))))
			{
				randomFail = true;
			}
		}
		else if (unitsAttack >= Mathf.RoundToInt(unitsDefend * 2.8f))
		{
			randomFail = true;
		}
		if (randomFail)
		{
			int dummy = 0;
			int dummy2 = 0;
			// The whole battle is resolved at once; the per-round loss outputs are throwaway
			// variables because the Outcome carries the totals.
			Outcome outcome = _attackProbability.DetermineOutcomeBattle(GameManager.game.isDevicePlayer, GameManager.game.player, countryAttack, countryDefense, unitsAttack, ref dummy, unitsDefend, ref dummy2, ref _dice);
			if (outcome.result == Outcome.OutcomeResult.Win)
			{
				lossAttacker = outcome.attackersLost;
				lossDefender = outcome.defendersLost;
			}
			else
			{
				Debug.LogWarning("[RollDiceLoaded] Attacker Should Win but Didn't | Forcing a Win");
				lossDefender = unitsDefend;
				// Forced win: the defence is wiped out and the attacker loses a random amount from
				// half its attacking units upward. With 10 attackers Random.Range(5, 8) gives 5 to
				// 7, since the integer maximum is excluded.
				int minAttLoses = Mathf.FloorToInt(unitsAttack / 2f);
				int maxAttLoses = unitsAttack - 2;
				lossAttacker = UnityEngine.Random.Range(minAttLoses, maxAttLoses);
				if (_isSimulator)
				{
					DiceSimulator.instance.IncrementWonButLossOutcome();
				}
			}
			// As in RollDiceOriginal, the defender is credited with attacker losses here.
			countryAttack.player.TrackWon(lossDefender);
			countryAttack.player.TrackLost(lossAttacker);
			countryDefense.player.TrackLost(lossDefender);
			countryDefense.player.TrackWon(lossAttacker);
			return true;
		}
		// Attacks below the thresholds are played as a normal round, still marked as blitz so no
		// network sync happens.
		return RollDiceOriginal(countryAttack, countryDefense, ref diceAttack, ref diceDefense, ref lossAttacker, ref lossDefender, true);
	}
}
