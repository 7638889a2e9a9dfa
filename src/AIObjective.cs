/*
 * AIObjective describes one planned AI attack for a player: a start country, an ordered path of
 * countries to move through, the target countries, and a success chance. The caller checks
 * isPossible before acting, then walks the path with GetAttackStartFrom and GetAttackNext, and
 * uses IsFinished to see whether every target has been taken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AIObjective {
    private float _chance = 0.0f;
    private Player _player = null;
    private Country _countryStart = null;
    private Country[] _path = null;
    private Country[] _countryTargets = null;


    public AIObjective(Player player, Country countryStart, Country[] path, Country[] countryTargets, float chance) {
        _player = player;
        _countryStart = countryStart;
        _path = path;
        _countryTargets = countryTargets;
        _chance = chance;
    }


    public float chance {
        get { return _chance; }
    }


    public bool isPossible {
        get { return IsPossible(_player, _countryStart, _chance, _path); }
    }


    public float unitsAttackRequired {
        get {
            return AIPathFinding.GetUnitsAttackMove(_player, _path);
        }
    }


    public Country countryStart {
        get { return _countryStart; }
    }


    public Country[] path {
        get { return _path; }
    }


    public Country[] countryTargets {
        get { return _countryTargets; }
    }


    /// <summary>
    /// Units on hand are the start country's units plus player.Units, minus one; e.g. 3 + 2 - 1 = 4
    /// must be at least the units AIPathFinding says the path needs, and chance must reach the AI's
    /// minObjectiveChance.
    /// </summary>
    public static bool IsPossible(Player player, Country countryStart, float chance, Country[] path) {
        if (countryStart == null || player == null) return false;
        float minObjectiveChance = player.currentAI.objectives.minObjectiveChance;
        return countryStart.units + player.Units - 1 >= AIPathFinding.GetUnitsAttackMove(player, path) && chance >= minObjectiveChance;
    }

    /// <summary>
    /// With a null start country isPossible is always false, and with no targets IsFinished is
    /// always true.
    /// </summary>
    public static AIObjective CreateEmpty() {
        return new AIObjective(GameManager.game.player, null, new Country[0], new Country[0], 0.0f);
    }


	/// <summary>
	/// Returns null when countryNow is not on the path or is its last country.
	/// </summary>
	public Country GetAttackNext(Country countryNow) {
        int index = Array.IndexOf(_path, countryNow);
        if(index != -1 && index < _path.Length - 1) {
            return _path[index + 1];
        }
        return null;
    }


    /// <summary>
    /// Returns the country just before the first path entry the player does not own; index 0 is
    /// never returned, even if it is foreign. If none is found, it logs each entry's ownership and
    /// returns null.
    /// </summary>
    public Country GetAttackStartFrom() {
        List<string> l = new List<string>();
        for (int i = 0; i < _path.Length; i++) {
            Country country = _path[i];
            l.Add(country.name + " = " + (country.player == _player) + " " + i);
            if (country.player != _player && i > 0) {
                return _path[i - 1];
            }
        }
        Debug.Log("Get Attack Start: " + string.Join(", ", l.ToArray()));
        return null;
    }


    /// <summary>
    /// An empty target array counts as finished.
    /// </summary>
    public bool IsFinished() {
        int count = 0;
        foreach(Country country in _countryTargets) {
            if(country.player == _player) {
                ++count;
            }
        }
        return count == _countryTargets.Length;
    }


}
