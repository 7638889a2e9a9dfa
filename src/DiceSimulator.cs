/*
 * Runs many automatic battles between two countries in a Unity UI and reports statistics. Awake
 * stores the static instance, fills the input fields with defaults and wires the toggle and the
 * button. It then builds a ClassicGameControl with a random seed, gives countries[0] and
 * countries[1] one new player each, and registers the game and players in GameManager with the
 * dice flagged as simulator. A click on simulate starts a coroutine that reads the inputs, resets
 * both countries before every Blitz, counts wins, losses and limit hits, and writes the totals to
 * logLabel. _wonButLossOutcome is only raised through IncrementWonButLossOutcome, which callers
 * reach through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceSimulator : MonoBehaviour
{
    /// <summary>
    /// Set in SetProperties during Awake; until then instance returns null.
    /// </summary>
    private static DiceSimulator _instance;
    public static DiceSimulator instance
    {
        get { return _instance; }
    }

    private int _attackerTroops;
    private int _defenderTroops;
    private int _battles;
    private int _attackerLimit;
    private int _defenderLimit;
    /// <summary>
    /// Reset to zero at the start of every run and included in the result line.
    /// </summary>
    private int _wonButLossOutcome;

    private bool _logResults;

    public InputField attackerLabel, defenderLabel, battlesLabel, attackerLimitLabel, defenderLimitLabel;
    public Toggle logResultsToggle;
    public Text logLabel;
    public Button simulateButton;

    private ClassicGameControl _game;
    private Player[] _players;
    /// <summary>
    /// Needs at least two entries: index 0 is always the attacker and index 1 the defender.
    /// </summary>
    public Country[] countries;
    private Country _attackerCountry;
    private Country _defenderCountry;

    void Awake()
    {
        SetProperties();
        SetupGame();
    }

    public void IncrementWonButLossOutcome()
    {
        _wonButLossOutcome++;
    }

    void SetProperties()
    {
        _instance = this;

        // Defaults are 20 attackers against 5 defenders over 500 battles; a limit of 0 turns that
        // limit's tally off.
        _attackerTroops = 20;
        _defenderTroops = 5;
        _battles = 500;
        _attackerLimit = 0;
        _defenderLimit = 0;
        _wonButLossOutcome = 0;
        _logResults = true;

        attackerLabel.text = _attackerTroops.ToString();
        defenderLabel.text = _defenderTroops.ToString();
        battlesLabel.text = _battles.ToString();
        attackerLimitLabel.text = _attackerLimit.ToString();
        defenderLimitLabel.text = _defenderLimit.ToString();

        // The listener is added before isOn is set, so if the toggle was off, setting it to true
        // fires OnLogResultsClick with the same value.
        logResultsToggle.onValueChanged.AddListener(OnLogResultsClick);
        logResultsToggle.isOn = _logResults;

        simulateButton.onClick.AddListener(OnSimulateClick);
    }

    void SetupGame()
    {
        // The int overload of Random.Range excludes its maximum, so the seed lies between
        // int.MinValue and int.MaxValue minus 1.
        var seed = Random.Range(int.MinValue, int.MaxValue);
        _game = new ClassicGameControl(seed, countries);

        _players = new Player[2];
        _players[0] = new Player("Player 1");
        _players[1] = new Player("Player 2");

        countries[0].player = _players[0];
        countries[1].player = _players[1];

        GameManager.game = _game;
        GameManager.game.gameDices.isSimulator = true;
        GameManager.players = _players;
    }

    void Simulate()
    {
        StartCoroutine(SimulateInternal());
    }

    System.Collections.IEnumerator SimulateInternal()
    {
        // Only these three fields are checked for empty text; the two limit fields must still hold
        // integers, because they are parsed as well.
        if (attackerLabel.text != string.Empty && defenderLabel.text != string.Empty && battlesLabel.text != string.Empty)
        {
            _attackerTroops = int.Parse(attackerLabel.text);
            _defenderTroops = int.Parse(defenderLabel.text);
            _battles = int.Parse(battlesLabel.text);
            _attackerLimit = int.Parse(attackerLimitLabel.text);
            _defenderLimit = int.Parse(defenderLimitLabel.text);

            _wonButLossOutcome = 0;

            _attackerCountry = countries[0];
            _defenderCountry = countries[1];

            ClearLog();

            Log("[Initializing Battle] " + _attackerTroops + "v" + _defenderTroops);

            int wins = 0;
            int losses = 0;

            int attackersLost = 0;
            int defendersLost = 0;

            int attackersLimit = 0;
            int defendersLimit = 0;

            string battleLog = string.Empty;

            for (int i = 0; i < _battles; i++)
            {
                // Every battle starts again from the entered troop counts, because Blitz changes
                // the units of both countries.
                _attackerCountry.units = _attackerTroops;
                _defenderCountry.units = _defenderTroops;

                _game.mode = GameControl.eMode.combat;
                // A true result from Blitz counts as a win for the attacker.
                if (_game.Blitz(_attackerCountry, _defenderCountry, null))
                {
                    wins++;
                }
                else
                {
                    losses++;
                }

                // Troops lost are the starting count minus the units left, e.g. 20 attackers
                // ending with 14 means 6 lost.
                attackersLost = _attackerTroops - _attackerCountry.units;
                defendersLost = _defenderTroops - _defenderCountry.units;

                // Counts battles in which a side lost at least its limit: with a limit of 5,
                // losing 6 counts and losing 4 does not.
                if (_attackerLimit > 0 && attackersLost >= _attackerLimit)
                {
                    attackersLimit++;
                }

                if (_defenderLimit > 0 && defendersLost >= _defenderLimit)
                {
                    defendersLimit++;
                }

                // Per-battle lines are kept only when logging is on and there are at most 1200
                // battles, which bounds the size of the log text.
                if (_logResults && _battles <= 1200)
                {
                    battleLog += "[" + i + "] " + _attackerCountry.units + "v" + _defenderCountry.units + "\n";
                }
            }

            // The ratio is computed in floats, e.g. 437 wins of 500 gives 87.4%; with 0 battles it
            // is 0/0 and prints NaN.
            Log("[Result] Wins: " + wins
                + " | Losses: " + losses
                + " | Win Ratio: " + ((float)wins / (float)_battles) * 100f + "%"
                + " | Won But Had Loss Outcome: " + _wonButLossOutcome);

            if (_attackerLimit > 0)
            {
                Log("[Result] Instances of attacker losing [" + _attackerLimit + "] or more: " + attackersLimit);
            }

            if (_defenderLimit > 0)
            {
                Log("[Result] Instances of defender losing [" + _defenderLimit + "] or more: " + defendersLimit);
            }

            Log("\n" + battleLog);
        }

        // The whole loop runs before this yield, so a run finishes within the frame that started
        // it.
        yield return null;
    }

    void ClearLog()
    {
        logLabel.text = string.Empty;
    }

    void Log(string s)
    {
        // Appends, so lines pile up until ClearLog runs at the start of the next simulation.
        logLabel.text += s + "\n";
    }

    void OnLogResultsClick(bool value)
    {
        _logResults = value;
    }

    void OnSimulateClick()
    {
        Simulate();
    }
}
