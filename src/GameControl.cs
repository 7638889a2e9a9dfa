/*
 * Runs the turn state of one game as a base class: it holds the phase (claim, deploy, combat,
 * fortify), the current player, turn timing, and the card and dice helpers built from the seed and
 * country list. Public actions such as Claim, Deploy, Attack, Blitz and Fortify check the phase
 * and ownership first, then call protected virtual Execute methods whose bodies here only return
 * false. Next and ForceNext pick a per-phase handler from the mode the same way. Player order,
 * round counting and control checks read the shared GameManager.players array and PackManager.map.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

public class GameControl
{
	public enum eMode
	{
		claim,
		deploy,
		combat,
		fortify
	}

	/// <summary>
	/// Change it through the mode property, not directly, so the game UI input is cleared on each
	/// phase change.
	/// </summary>
	protected eMode _mode;
	protected bool _isFastForward;
	protected float _timeStarted;
	protected int _turnsPassed;
	protected int _currentRound;
	/// <summary>
	/// Time.time when the current player's turn began; timePassed and timeLeft are measured from
	/// it.
	/// </summary>
	protected float _timeSinceUserTurn;
	protected GameControlCards _cards;
	protected GameControlDice _gameDices;
	protected Player _player;
	protected List<Player> _playersLost;

	public GameControl(int seed, Country[] countries)
	{
		mode = eMode.claim;
		_timeStarted = Time.time;
		_currentRound = -1;
		_turnsPassed = 0;
		_timeSinceUserTurn = 0f;
		_cards = new GameControlCards(countries);
		_gameDices = new GameControlDice(seed);
		_playersLost = new List<Player>();
	}

	public int turnsPassed
	{
		get
		{
			return _turnsPassed;
		}
	}

	public float timeLeft
	{
		get
		{
			// With unlimited turn time timePassed is 0, so this returns the full configured turn
			// time.
			return GameManager.GetTurnTimeSeconds() - timePassed;
		}
	}

	public float totalTimePassed
	{
		get
		{
			return Time.time - timeStarted;
		}
	}

	public bool isFastForward
	{
		get
		{
			return _isFastForward;
		}
		set
		{
			_isFastForward = value;
		}
	}

	public float timeStarted
	{
		get
		{
			return _timeStarted;
		}
		set
		{
			_timeStarted = value;
		}
	}

	public GameControlCards cards
	{
		get
		{
			return _cards;
		}
	}

	public GameControlDice gameDices
	{
		get
		{
			return _gameDices;
		}
	}

	public Player player
	{
		get
		{
			return _player;
		}
	}

	public List<Player> playersLost
	{
		get
		{
			return _playersLost;
		}
	}

	public eMode mode
	{
		get
		{
			return _mode;
		}
		set
		{
			_mode = value;
			if (UIManager.game != null)
			{
				UIManager.game.input.Clear();
			}
		}
	}

	public float timePassed
	{
		get
		{
			if (GameManager.turnTime == GameManager.eTurnTime.unlimited)
			{
				return 0f;
			}
			// Example: a turn that began at Time.time 100 reads 7 at time 107.
			return Time.time - this._timeSinceUserTurn;
		}
		set
		{
			// Stores a start time that makes the getter return value; setting 5 at Time.time 100
			// stores 95.
			this._timeSinceUserTurn = Time.time - value;
		}
	}

	public Player nextPlayer
	{
		get
		{
			// With no current player IndexOf gives -1, so the search starts at seat 0.
			int num = Array.IndexOf(GameManager.players, _player);
			// Walks seats after the current one and wraps around; with 4 players and the current
			// at index 2 it checks 3, 0, 1, then 2. Players with no countries are skipped except
			// during claim, when any seat is taken. Returns null if no one owns a country.
			for (int i = 0; i < GameManager.players.Length; i++)
			{
				Player player = GameManager.players[(num + 1 + i) % GameManager.players.Length];
				if (player.countriesOwn.Length > 0 || mode == eMode.claim)
				{
					return player;
				}
			}
			return null;
		}
	}

	public Player previousPlayer
	{
		get
		{
			int num = Array.IndexOf(GameManager.players, this._player);
			// Steps back one seat with wraparound and skips no one; index 0 of 4 gives index 3.
			return GameManager.players[(num - 1 + GameManager.players.Length) % GameManager.players.Length];
		}
	}

	public Player devicePlayer
	{
		get
		{
			foreach (Player player in GameManager.players)
			{
				if (player != null && player.isDevice)
				{
					return player;
				}
			}
			return null;
		}
	}

	public Player firstPlayer
	{
		get
		{
			foreach (Player player in GameManager.players)
			{
				// During claim this never matches, so firstPlayer is null and StartTurn does not
				// advance the round.
				if (player.countriesOwn.Length > 0 && mode != eMode.claim)
				{
					return player;
				}
			}
			return null;
		}
	}

	public bool isInControl
	{
		get
		{
			// Offline play always has control; online, only the client whose Photon player owns
			// the current turn does.
			if (NetworkManager.isConnected && NetworkManager.isJoined)
			{
				if (_player.photonPlayer == NetworkManager.player)
				{
					return true;
				}
				return false;
			}
			return true;
		}
	}

	public int countEmptyCountries
	{
		get
		{
			int num = 0;
			foreach (Country country in PackManager.map.countries)
			{
				if (country.player == null)
				{
					num++;
				}
			}
			return num;
		}
	}

	public int countSpareUnits
	{
		get
		{
			int num = 0;
			foreach (Player player in GameManager.players)
			{
				num += player.Units;
			}
			return num;
		}
	}

	public bool isDevicePlayer
	{
		get
		{
			return _player == devicePlayer;
		}
	}

	protected bool isSkipUi
	{
		get
		{
			return _player.isAi && this._player.ai.time.isFastForward;
		}
	}

	/// <summary>
	/// The base always gives the classic AI type.
	/// </summary>
	public virtual AI.Type GetAutomatedBotType()
	{
		return AI.Type.classic;
	}

	public void SetPlayer(Player value, string source, string reason)
	{
		// The turn timer restarts only when the player actually changes, so setting the same
		// player again keeps the time already used.
		if (value != this._player)
		{
			this._timeSinceUserTurn = Time.time;
		}
		UIManager.game.action.TriggerSelectionClear(true);
		// Read before _player is replaced: if the outgoing AI was fast-forwarding, the incoming AI
		// starts in fast-forward too. value must not be null because it is dereferenced below.
		bool flag = this._player != null && this._player.isAi && this._player.ai.time.isFastForward;
		this._player = value;
		if (value.IsAutomated)
		{
			value.automatedAi.StartAction(false);
			// Automated players and humans both clear the game-wide fast-forward flag; only an AI
			// following an AI can keep it.
			this._isFastForward = false;
		}
		if (value.isAi)
		{
			value.ai.StartAction(flag);
		}
		else
		{
			this._isFastForward = false;
		}
	}

	public void EnterFastForward()
	{
		_isFastForward = true;
		if (_player.isAi)
		{
			// Only AI timing is sped up; UIManagerCast is told only when it reports a connection.
			_player.ai.time.FastForward();
		}
		if (UIManagerCast.isConnected)
		{
			UIManagerCast.game.OnFastForward();
		}
	}

	public void UpdateRound(int round)
	{
		_currentRound = round;
		Debug.Log("[UpdateRound] Round: " + _currentRound);
	}

	public bool Claim(Country country)
	{
		if (mode == eMode.claim)
		{
			if (country != null)
			{
				return ExecuteClaim(country);
			}
		}
		return false;
	}

	public bool Deploy(Country country, int countUnits)
	{
		if (mode == eMode.deploy && country.player == _player)
		{
			if (_player.Units >= countUnits)
			{
				return ExecuteDeploy(country, countUnits);
			}
		}
		return false;
	}

	public bool Attack(Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend, bool isShowDice, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin)
	{
		return this.Attack(countryBase, countryTarget, countDiceAttack, countDiceDefend, isShowDice, OnConfirmUnitsIfWin, 0);
	}

	public bool Attack(Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend, bool isShowDice, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
	{
		// An owned target with no units is set to 1 before the attack check, so the defence can
		// still roll a die. Blitz does the same for zero or fewer units.
		if (countryTarget.units == 0 && countryTarget.player != null)
		{
			countryTarget.units = 1;
		}
		if (CanAttack(countryBase, countryTarget))
		{
			return ExecuteAttack(countryBase, countryTarget, countDiceAttack, countDiceDefend, isShowDice, OnConfirmUnitsIfWin, countUnitsMoveAi);
		}
		return false;
	}

	public bool Blitz(Country countryBase, Country countryTarget, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin)
	{
		return this.Blitz(countryBase, countryTarget, OnConfirmUnitsIfWin, 0);
	}

	public bool Blitz(Country countryBase, Country countryTarget, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
	{
		if (countryTarget.units <= 0 && countryTarget.player != null)
		{
			countryTarget.units = 1;
		}
		if (CanAttack(countryBase, countryTarget))
		{
			return ExecuteBlitz(countryBase, countryTarget, OnConfirmUnitsIfWin, countUnitsMoveAi);
		}
		return false;
	}

	public bool Fortify(Country countryFrom, Country countryTo, int countUnits)
	{
		// The source must keep at least one unit: a country with 5 units can move at most 4.
		if (mode == eMode.fortify && countryFrom != countryTo && countryFrom.player == _player && countryTo.player == _player && countryFrom.units >= countUnits + 1)
		{
			return ExecuteFortify(countryFrom, countryTo, countUnits);
		}
		return false;
	}

	public bool Next(bool isAutoSetup = false)
	{
		// Automated setup skips the host's session update and the selection clear.
		if (!isAutoSetup)
		{
			if (GameManager.session != null && NetworkManager.isHost)
			{
				GameManager.session.Update();
			}
			UIManager.game.action.TriggerSelectionClear(true);
		}
		switch (_mode)
		{
		case eMode.claim:
			return NextClaim(isAutoSetup);
		case eMode.deploy:
			return NextDeploy(isAutoSetup);
		case eMode.combat:
			return NextCombat(isAutoSetup);
		case eMode.fortify:
			return NextFortify(isAutoSetup);
		default:
			return false;
		}
	}

	public void ForceNext()
	{
		// Tidies the UI (tooltip, unit panel, camera, time warning sound) before forcing the phase
		// handler, so nothing stays open from the interrupted turn.
		if (UIManager.overlay.tooltip.isOpen)
		{
			UIManager.overlay.tooltip.Close();
		}
		if (UIManager.game.units.isOpen)
		{
			UIManager.game.units.ForceClose(true);
		}
		UIManager.game.camera.Set(GameCamera.eType.initial, new Country[0]);
		Data.audio.sfx_GameTimeWarning.Stop();
		switch (_mode)
		{
		case eMode.claim:
			ForceNextClaim();
			break;
		case eMode.deploy:
			ForceNextDeploy();
			break;
		case eMode.combat:
			ForceNextCombat();
			break;
		case eMode.fortify:
			ForceNextFortify();
			break;
		}
	}

	public void AddPlayerLost(Player player)
	{
		this._playersLost.Add(player);
	}

	public void ResetPlayersLost()
	{
		this._playersLost.Clear();
	}

	protected virtual void StartTurn()
	{
		// The round counter rises once per cycle, when the turn comes back to the first seat that
		// owns a country, and the new value is sent over the network.
		if (this._player == firstPlayer)
		{
			GameManager.currentRound++;
			NetworkRisk.UpdateRound(GameManager.currentRound);
		}
	}

	/// <summary>
	/// These protected virtual steps have stub bodies here: each returns false except NextCombat
	/// and NextFortify, which return true, and the ForceNext, EndTurn and HandoutUnits methods do
	/// nothing. What each phase does comes from whichever override is in use.
	/// </summary>
	protected virtual bool ExecuteClaim(Country country)
	{
		return false;
	}

	protected virtual bool ExecuteDeploy(Country country, int countUnits)
	{
		return false;
	}

	protected virtual bool ExecuteAttack(Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend, bool isShowDice, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
	{
		return false;
	}

	protected virtual bool ExecuteBlitz(Country countryBase, Country countryTarget, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi)
	{
		return false;
	}

	protected virtual bool AttackWithDice(Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend, ref int lossAttacker, ref int lossDefender, GameUnits.DOnConfirmUnits OnConfirmUnitsIfWin, int countUnitsMoveAi, bool isFromBlitz, int blitzRound = -1)
	{
		return false;
	}

	protected virtual bool CanAttack(Country countryBase, Country countryTarget)
	{
		return false;
	}

	protected virtual bool RollDice(Country countryAttack, Country countryDefense, ref int diceAttack, ref int diceDefense, ref int lossAttacker, ref int lossDefender, bool isFromBlitz)
	{
		return false;
	}

	protected virtual bool ExecuteFortify(Country countryFrom, Country countryTo, int countUnits)
	{
		return false;
	}

	protected virtual bool NextClaim(bool isAutoSetup)
	{
		return false;
	}

	protected virtual bool NextDeploy(bool isAutoSetup)
	{
		return false;
	}

	protected virtual bool NextCombat(bool isAutoSetup)
	{
		return true;
	}

	protected virtual bool NextFortify(bool isAutoSetup)
	{
		return true;
	}

	protected virtual void ForceNextClaim()
	{}

	protected virtual void ForceNextDeploy()
	{}

	protected virtual void ForceNextCombat()
	{}

	protected virtual void ForceNextFortify()
	{}

	protected virtual void EndTurn()
	{
	}

	protected virtual void HandoutUnits()
	{
	}

	protected Continent[] GetOwnedContinents(Player player)
	{
		List<Continent> list = new List<Continent>();
		foreach (Continent continent in PackManager.map.continents)
		{
			int num = 0;
			for (int i = 0; i < continent.countries.Length; i++)
			{
				if (continent.countries[i].player == player)
				{
					num++;
				}
			}
			// A continent counts as owned only when every one of its countries belongs to the
			// player; a continent with no countries also passes this test.
			if (num == continent.countries.Length)
			{
				list.Add(continent);
			}
		}
		return list.ToArray();
	}

	protected Country[] GetOwnedCountries(Player player)
	{
		List<Country> list = new List<Country>();
		foreach (Country country in PackManager.map.countries)
		{
			if (country.player == player)
			{
				list.Add(country);
			}
		}
		return list.ToArray();
	}

	protected void ShowWarning(DTranslation copy, params object[] args)
	{
		// Only the player on this device sees the popup; for others the formatted text just goes
		// to the log.
		if (_player.isDevice)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, copy, args);
			return;
		}
		Debug.LogWarning(copy.Vars(args));
	}

	protected IEnumerator DelayedOpenTray(BaseTray.eTray tray, float delay)
	{
		// Waits with ToolsCoroutine.WaitForRealSeconds, run on UIManager.instance, then opens the
		// tray.
		yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(delay));
		UIManager.game.OpenTray(tray);
	}
}
