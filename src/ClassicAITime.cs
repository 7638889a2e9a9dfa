/*
 * Supplies the AI's waiting times in seconds and its turn timeout. The initial wait, the wait
 * before each action and the wait before the next phase are each a fixed base plus a GetTimeRange
 * amount, and all three are 0 while _isFastForward is set. IsTimeout measures elapsed time from
 * _timeStart.
 */
using UnityEngine;

public class ClassicAITime : AITime
{

    public ClassicAITime(Player player)
        : base(player)
    {
    }

    public override float GetInitialTime()
    {
        float result = 0f;
        if(!_isFastForward)
        {
            result = 1.2f;
            result += GetTimeRange(0f, 0.75f);
        }
        return result;
    }
    public override float GetBeforeActionTime()
    {
        float result = 0f;
        if (!_isFastForward)
        {
            result = 0.45f;
            result += this.GetTimeRange(0f, 0.5f);
        }
        return result;
    }
    public override float GetNextPhaseTime()
    {
        float result = 0f;
        if (!_isFastForward)
        {
            result = 0.75f;
            result += this.GetTimeRange(0f, 0.75f);
        }
        return result;
    }

    public override bool IsTimeout()
    {
        bool result = false;
        // The budget is 66% of the turn time, capped at 60 s, with a 4 s margin. A 90 s turn gives
        // 59.4 s, so the timeout comes 55.4 s after _timeStart. A 120 s turn hits the cap and
        // times out at 56 s.
        float availableTime = Mathf.Min(60f, GameManager.GetTurnTimeSeconds() * 0.66f);
        if (Time.time - this._timeStart >= availableTime - 4f)
        {
            result = true;
        }
        return result;
    }
}
