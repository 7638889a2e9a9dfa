using UnityEngine;

/// <summary>
/// Base timing policy for a player's AI. Each delay getter returns one second, and IsTimeout
/// returns false; subclasses can override these. GetTimeRange gives them a random value between two
/// bounds.
/// </summary>
public class AITime {

	public AITime(Player player) {
		_player = player;
		_isFastForward = false;
		_timeStart = 0f;
	}

	protected bool		_isFastForward;
	public bool isFastForward {
		get { return _isFastForward; }
		set { _isFastForward = value; }
	}

	protected float		_timeStart;
	public float timeStart {
		get { return _timeStart; }
		set { _timeStart = value; }
	}

	protected Player _player;

	/// <summary>
	/// Sets the flag before restarting, so the next action can already see fast-forward mode; the
	/// current AI's action is stopped and then the next one begins.
	/// </summary>
	public void FastForward() {
		_isFastForward = true;
		_player.currentAI.StopAction();
		_player.currentAI.NextAction();
	}

	public virtual float GetInitialTime() {
		return 1f;
	}

	public virtual float GetBeforeActionTime() {
		return 1f;
	}

	public virtual float GetNextPhaseTime() {
		return 1f;
	}

	public virtual bool IsTimeout() {
		return false;
	}

	protected float GetTimeRange(float timeA, float timeB) {
		return Random.Range(timeA, timeB);
	}

}
