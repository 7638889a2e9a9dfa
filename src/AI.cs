/*
 * Runs one player's computer turn: CreateAI picks a subclass by Type and builds the per-phase
 * helpers, all sharing the same Player, and StartAction then starts a loop of coroutines. Each
 * pass of the loop waits, checks for timeout and game over, runs the helper coroutine for the
 * current game mode and, once it finishes, calls NextAction again. NextAction always stops the
 * routines it has stored before starting a new one. The loop ends as soon as isStillActive turns
 * false.
 */
using UnityEngine;
using System.Collections;

// This is the client AI, the one that en app player meets. Use this to create AI actions for things like attacking and deploying.

public class AI {
	
	// The weapon rating for the units to see a winning chance vs an enemy
	public const float UNITS_AVERAGE_WIN = 1.3f;
	
	public enum Type { classic, zombie, zombieHuman };
	/// <summary>
	/// ChangeFocus picks only continents, agressive, defensive or playerFriendly, so random is
	/// reached only through CreateAI or SetFocus.
	/// </summary>
	public enum Focus { random, continents, defensive, playerFriendly, agressive };
	public enum Difficulty { easy, medium, hard, expert };
	
	protected Type _type;
	protected Focus _focus;
	protected Difficulty _difficulty;
    protected Player _player;
	protected AIClaim _claim;
	protected AIDeploy _deploy;
	protected AIAttack _attack;
	protected AIFortify _fortify;
	protected AIObjectives _objectives;
	protected AICards _cards;
	protected AIGoals _goals;
	protected AITime _time;
	protected AIHelper _helper;
	
	/// <summary>
	/// The outer loop started by NextAction; the phase coroutine it waits on is kept in
	/// _actionInternalRoutine, so StopAction can halt both.
	/// </summary>
	protected Coroutine _actionRoutine;
	protected Coroutine _actionInternalRoutine;
    
    public Type type { get { return _type; } }
	public Focus focus { get { return _focus; } }
	public Difficulty difficulty { get { return _difficulty; } }
	public AIClaim claim { get { return _claim; } }
	public AIDeploy deploy { get { return _deploy; } }
	public AIAttack attack { get { return _attack; } }
	public AIFortify fortify { get { return _fortify; } }
	public AIObjectives objectives { get { return _objectives; } }
	public AICards cards { get { return _cards; } }
	public AIGoals goals { get { return _goals; } }
	public AITime time { get { return _time; } }
	public AIHelper helper { get { return _helper; } }
	
	public bool isStillActive {
		// True only when it is this player's turn, the player is an AI or automated, and, in a
		// networked game, this machine is the host; offline the network part is simply true.
		get { return ( GameManager.game.player == _player ) && ( _player.isAi || _player.IsAutomated ) && ( NetworkManager.isConnected ? NetworkManager.isConnected && NetworkManager.isHost : true ); }
	}
	
	/// <summary>
	/// If GetAIClass returns null (a Type value outside its three cases), ClassicAI is used.
	/// Initialize must run before anything reads the helper properties.
	/// </summary>
	public static AI CreateAI( Type type, Player player, Difficulty difficulty, Focus focus ) {
		System.Type aiClass = GetAIClass( type );
		if( aiClass == null ) {
			Debug.LogError( "[AI] Couldn't find the class based on type: " + type + ". Setting to ClassicAI just in case." );
			aiClass = typeof( ClassicAI );
		}
		AI result = ( AI ) System.Activator.CreateInstance( aiClass ) as AI;
		result.Initialize( type, player, difficulty, focus );
		return result;
	}
	
	/// <summary>
	/// Resetting timeStart makes later timeout checks count from this call. The flag lets a
	/// fast-forward carry on into this turn.
	/// </summary>
	public void StartAction( bool isContinueFastForward = false ) {
		_time.timeStart = Time.time;
		_time.isFastForward = isContinueFastForward;
		NextAction();
	}
	
	public void NextAction() {
		// Stopping first means a restart never leaves an earlier loop running. If the AI is no
		// longer active, nothing new starts.
		StopAction();
		if( GameManager.game != null ) {
			if( !isStillActive ) {
				_actionRoutine = null;
				return;
			}
			_actionRoutine = Main.StartRoutine( ExecuteActionInternal() );
		}
	}
	
	public void StopAction() {
		if( _actionRoutine != null ) {
			Main.StopRoutine( _actionRoutine );
			_actionRoutine = null;
		}
		if( _actionInternalRoutine != null ) {
			Main.StopRoutine( _actionInternalRoutine );
			_actionInternalRoutine = null;
		}
	}
	
	public void SetFocus( Focus focus ) {
		_focus = focus;
	}
	
	public void ChangeFocus() {
		System.Collections.Generic.List<Focus> focuses = new System.Collections.Generic.List<Focus>();
		
		// For example, easy picks from three focuses; Random.Range(0, 3) with int bounds excludes
		// 3, so the index is 0 to 2.
		if( _difficulty == Difficulty.easy ) {
			focuses = new System.Collections.Generic.List<Focus>{ Focus.playerFriendly, Focus.defensive, Focus.continents };
		} else if( _difficulty == Difficulty.medium || _difficulty == Difficulty.hard ) {
			focuses = new System.Collections.Generic.List<Focus>{ Focus.continents, Focus.agressive, Focus.defensive };
		} else if( _difficulty == Difficulty.expert ) {
			focuses = new System.Collections.Generic.List<Focus>{ Focus.continents, Focus.agressive };
		}
		
		_focus = focuses[ Random.Range( 0, focuses.Count ) ];
	}
	
	/// <summary>
	/// Every helper gets the same Player. Subclasses override this and can build further helpers
	/// after calling it.
	/// </summary>
	protected virtual void Initialize( Type type, Player player, Difficulty difficulty, Focus focus = Focus.continents ) {
		_type = type;
        _player = player;
		_difficulty = difficulty;
		_focus = focus;
		
		_objectives = new AIObjectives( _player );
		
		_claim = new AIClaim( _player );
		_deploy = new AIDeploy( _player );
		_attack = new AIAttack( _player );
		_fortify = new AIFortify( _player );
		_cards = new AICards( _player );
		_goals = new AIGoals( _player );
		_time = new AITime( _player );
		_helper = new AIHelper( _player );
	}
	
	/// <summary>
	/// Returns null for any value not in the switch, which CreateAI handles.
	/// </summary>
	private static System.Type GetAIClass( Type type ) {
		System.Type result = null;
		switch( type ) {
			case Type.classic:
				result = typeof( ClassicAI );
				break;
			case Type.zombie:
				result = typeof( ZombieAI );
				break;
			case Type.zombieHuman:
				result = typeof( ZombieHumanAI );
				break;
		}
		return result;
	}
	
	private IEnumerator ExecuteActionInternal() {
        if( !isStillActive ) { yield break; }

        // While paused, the loop re-checks every 0.15 seconds by restarting through NextAction. It
        // does not use the initial wait.
        if( GameManager.isPaused ) {
            yield return new WaitForSeconds( 0.15f );
            NextAction();
            yield break;
        }

		yield return new WaitForSeconds( _time.GetInitialTime() );

		// Timeout is checked after the initial wait. On timeout the game is forced to its next
		// step instead of the AI acting.
		if( _time.IsTimeout() ){ GameManager.game.ForceNext(); yield break; }
		if( GameManager.CheckGameOver() ) { yield break; }
		
        if( _actionInternalRoutine != null ) { Main.StopRoutine( _actionInternalRoutine ); _actionInternalRoutine = null; }
        IEnumerator actionInternal = GetInternalAction( GameManager.game.mode );
        Debug.Log( _difficulty + " " + _player.name );
        // Modes other than claim, deploy, combat and fortify give null. In that case no action
        // runs, and the loop just repeats through NextAction.
        if( actionInternal != null ) {
			_actionInternalRoutine = Main.StartRoutine( actionInternal );
			yield return _actionInternalRoutine;
		}

		// Re-arms the loop once the phase coroutine ends. NextAction stops this routine and starts
		// a new one.
		NextAction();
	}
	
	// coroutine handler for the turns
	private IEnumerator GetInternalAction( GameControl.eMode mode ) {
		IEnumerator result = null;
		
		if( mode == GameControl.eMode.claim ) {
			result = _claim.ExecuteAction();
		} else if( mode == GameControl.eMode.deploy ) {
			result = _deploy.ExecuteAction();
		} else if( mode == GameControl.eMode.combat ) {
			result = _attack.ExecuteAction();
		} else if( mode == GameControl.eMode.fortify ) {
			result = _fortify.ExecuteAction();
		}
		return result;
	}
}
