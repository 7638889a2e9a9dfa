/*
 * Supplies the zombie AI's delays: a fixed base plus a random extra from GetTimeRange, or zero
 * when fast-forwarding, and a turn timeout check.
 */
using UnityEngine;

public class ZombieAITime : AITime
{
	public ZombieAITime(Player player) : base(player)
	{
	}

	public override float GetInitialTime()
	{
		float num = 0f;
		if (!this._isFastForward)
		{
			num = 1.2f;
			num += base.GetTimeRange(0f, 0.75f);
		}
		return num;
	}

	public override float GetBeforeActionTime()
	{
		float num = 0f;
		if (!this._isFastForward)
		{
			num = 0.45f;
			num += base.GetTimeRange(0f, 0.5f);
		}
		return num;
	}

	public override float GetNextPhaseTime()
	{
		float num = 0f;
		if (!this._isFastForward)
		{
			num = 0.75f;
			num += base.GetTimeRange(0f, 0.75f);
		}
		return num;
	}

	public override bool IsTimeout()
	{
		bool result = false;
		// The budget is two thirds of the turn time, capped at 60 seconds, and timeout fires 4
		// seconds early: a 30 second turn gives 19.8, so timeout after 15.8 seconds.
		float num = Mathf.Min(60f, (float)GameManager.GetTurnTimeSeconds() * 0.66f);
		if (Time.time - this._timeStart >= num - 4f)
		{
			result = true;
		}
		return result;
	}
}
