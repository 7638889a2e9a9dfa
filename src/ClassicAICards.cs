/*
 * Weighs the yes/no options for trading cards for a classic AI player from its focus and
 * difficulty, with a random weight for any focus not listed.
 */
using UnityEngine;

public class ClassicAICards : AICards {

    public ClassicAICards(Player player) : base(player) { }

    public override AIParam<bool> GetTradeCards(bool doTrade, params object[] args) {

        // Aggressive focus, or hard or expert difficulty, is checked first, so it overrides the
        // focus branches below and always favours trading.
        if (_player.currentAI.focus == AI.Focus.agressive || 
            _player.currentAI.difficulty == AI.Difficulty.hard || _player.currentAI.difficulty == AI.Difficulty.expert) {
            return new AIParam<bool>(doTrade, doTrade ? 1f : 0f);
        
        } else if(_player.currentAI.focus == AI.Focus.continents || _player.currentAI.focus == AI.Focus.defensive) {
            return new AIParam<bool>(doTrade, 0.5f);

        } else if (_player.currentAI.focus == AI.Focus.playerFriendly) {
            // Player-friendly focus gives all the weight to not trading.
            return new AIParam<bool>(doTrade, doTrade ? 0f : 1f);

        }

        return new AIParam<bool>(doTrade, UnityEngine.Random.value);
    }
}
