/*
 * ClassicAI sets up the Classic version of each AI part (claim, deploy, attack, fortify,
 * objectives, cards, goals, time and helper) for one player.
 */
using UnityEngine;


public class ClassicAI : AI {
    public ClassicAI() {
        
    }


    /// <summary>
    /// Stores the settings, then gives each of the nine components the same player.
    /// </summary>
    protected override void Initialize(AI.Type type, Player player, AI.Difficulty difficulty, AI.Focus focus = AI.Focus.continents) {
        _type = type;
        _player = player;
        _difficulty = difficulty;
        _focus = focus;
        _claim = new ClassicAIClaim(_player);
        _deploy = new ClassicAIDeploy(_player);
        _attack = new ClassicAIAttack(_player);
        _fortify = new ClassicAIFortify(_player);
        _objectives = new ClassicAIObjectives(_player);
        _cards = new ClassicAICards(_player);
        _goals = new ClassicAIGoals(_player);
        _time = new ClassicAITime(_player);
        _helper = new ClassicAIHelper(_player);
    }
}
