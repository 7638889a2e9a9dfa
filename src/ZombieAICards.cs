/*
 * Decides whether the bot trades cards. Aggressive focus, or hard and expert difficulty, always
 * favours trading. Continents and defensive focus give both options 0.5, playerFriendly focus
 * favours not trading, and any other focus is random.
 */
using System;
using UnityEngine;

public class ZombieAICards : AICards
{
    public ZombieAICards(Player player) : base(player) { }

    public override AIParam<bool> GetTradeCards(bool doTrade, params object[] args)
    {
        if (_player.currentAI.focus == AI.Focus.agressive || _player.currentAI.difficulty == AI.Difficulty.hard || _player.currentAI.difficulty == AI.Difficulty.expert)
            return new AIParam<bool>(doTrade, doTrade ? 1f : 0f);
        if (_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive)
            return new AIParam<bool>(doTrade, 0.5f);

        if (_player.currentAI.focus == AI.Focus.playerFriendly)
            return new AIParam<bool>(doTrade, doTrade ? 0f : 1f);

        return new AIParam<bool>(doTrade, UnityEngine.Random.value);
    }
}
