/*
 * Weights the doTrade option for trading cards by focus and difficulty. Aggressive, hard or expert
 * AIs always prefer trading, and continents and defensive foci score both options 0.5.
 * Player-friendly prefers not trading, and any other focus scores randomly.
 */
using UnityEngine;

public class ZombieHumanAICards : AICards
{
    public ZombieHumanAICards(Player player) : base(player)
    {
    }

    public override AIParam<bool> GetTradeCards(bool doTrade, params object[] args)
    {
        if (_player.currentAI.focus == AI.Focus.agressive || _player.currentAI.difficulty == AI.Difficulty.hard || _player.currentAI.difficulty == AI.Difficulty.expert)
        {
            return new AIParam<bool>(doTrade, doTrade ? 1f : 0f, new object[0]);
        }

        if (_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<bool>(doTrade, 0.5f, new object[0]);
        }

        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            return new AIParam<bool>(doTrade, doTrade ? 0f : 1f, new object[0]);
        }

        // Default: Random
        return new AIParam<bool>(doTrade, UnityEngine.Random.value, new object[0]);
    }
}
