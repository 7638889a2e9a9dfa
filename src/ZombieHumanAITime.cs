/*
 * Gives the bot's pauses in seconds: before its first move, before each action and before moving
 * to the next phase. Each pause is a base value plus a random extra from GetTimeRange, or 0 when
 * fast-forwarding. IsTimeout signals when the turn time is nearly used up.
 */
using UnityEngine;

public class ZombieHumanAITime : AITime
{
    public ZombieHumanAITime(Player player) : base(player)
    {

    }

    public override float GetInitialTime()
    {
        float time = 0f;
        if (!_isFastForward)
        {
            time = 1.2f;
            time += GetTimeRange(0f, 0.75f);
        }
        return time;
    }

    public override float GetBeforeActionTime()
    {
        float time = 0f;
        if (!_isFastForward)
        {
            time = 0.45f;
            time += GetTimeRange(0f, 0.5f);
        }
        return time;
    }

    public override float GetNextPhaseTime()
    {
        float time = 0f;
        if (!_isFastForward)
        {
            time = 0.75f;
            time += GetTimeRange(0f, 0.75f);
        }
        return time;
    }

    public override bool IsTimeout()
    {
        bool isTimeout = false;

        // The limit is two thirds of the turn time, capped at 60 s, minus a 4 s margin. A 90 s
        // turn gives min(60, 59.4) - 4 = 55.4 s after _timeStart.
        float timeOutExtra = Mathf.Min(60f, GameManager.GetTurnTimeSeconds() * 0.66f);
        if (Time.time - _timeStart >= (timeOutExtra - 4f))
            isTimeout = true;
        return isTimeout;
    }
}
