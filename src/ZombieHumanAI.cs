/*
 * Initialize logs its start and stores the AI's type, player, difficulty and focus, which defaults
 * to continents. It then creates the claim, deploy, attack, fortify, objectives, cards, goals,
 * time and helper components, each a ZombieHumanAI variant bound to the same player.
 */
using System;
using UnityEngine;

public class ZombieHumanAI : AI
{
    protected override void Initialize(AI.Type type, Player player, AI.Difficulty difficulty, AI.Focus focus = AI.Focus.continents)
    {
        Debug.Log("[ZombieHumanAI] Initializing");
        this._type = type;
        this._player = player;
        this._difficulty = difficulty;
        this._focus = focus;
        this._claim = new ZombieHumanAIClaim(this._player);
        this._deploy = new ZombieHumanAIDeploy(this._player);
        this._attack = new ZombieHumanAIAttack(this._player);
        this._fortify = new ZombieHumanAIFortify(this._player);
        this._objectives = new ZombieHumanAIObjectives(this._player);
        this._cards = new ZombieHumanAICards(this._player);
        this._goals = new ZombieHumanAIGoals(this._player);
        this._time = new ZombieHumanAITime(this._player);
        this._helper = new ZombieHumanAIHelper(this._player);
    }

}
