/*
 * Configures the AI by storing its type, player, difficulty and focus. It then creates one Zombie
 * component per decision area: claim, deploy, attack, fortify, objectives, cards, goals, time and
 * helper. Each component is bound to the same player, and focus defaults to continents.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ZombieAI : AI
{
    public ZombieAI() : base() { }

    protected override void Initialize(Type type, Player player, Difficulty difficulty, Focus focus = Focus.continents)
    {
        Debug.Log("[ZombieAI] Initializing");
        _type = type;
        _player = player;
        _difficulty = difficulty;
        _focus = focus;
        _claim = new ZombieAIClaim(_player);
        _deploy = new ZombieAIDeploy(_player);
        _attack = new ZombieAIAttack(_player);
        _fortify = new ZombieAIFortify(_player);
        _objectives = new ZombieAIObjectives(_player);
        _cards = new ZombieAICards(_player);
        _goals = new ZombieAIGoals(_player);
        _time = new ZombieAITime(_player);
        _helper = new ZombieAIHelper(_player);
    }
}
