/*
 * Scores countries for the claiming stage. GetClaimCountry weights a country by how much of its
 * continent this bot and its strongest rival already hold, and playerFriendly focus also steers
 * away from continents held by humans. GetClaimUnitsCountry favours the bot's countries that have
 * fewer units relative to its strongest one. GetClaimableCountries defers to the base class.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ZombieAIClaim : AIClaim
{
    public ZombieAIClaim(Player player) : base(player) { }

    protected override AIParam<Country> GetClaimCountry(Country country, params object[] args)
    {
        if (country == null)
            Debug.LogWarning("Country is null");

        float ContinentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float ContinentOwnershipOthers = 0f;
        float ContinentOwnershipHumans = 0f;
        // The Others and Humans values keep the largest share held by any single player, not a
        // sum. The human check runs before the self-skip, so this player counts as human too if it
        // is not an AI.
        foreach (Player player in GameManager.players)
        {
            if (!player.isAi)
                ContinentOwnershipHumans = Mathf.Max(ContinentOwnershipHumans, _player.currentAI.helper.GetContinentOwnership(country.continent, player));
            if (player == _player)
                continue;

            ContinentOwnershipOthers = Mathf.Max(ContinentOwnershipOthers, _player.currentAI.helper.GetContinentOwnership(country.continent, player));
        }

        string debug = "Continent Bot " + AIDebug.FormatP(ContinentOwnership) + ", ";
        debug += "ContinentOthers? " + AIDebug.FormatP(ContinentOwnershipOthers) + ", ";
        debug += "ContinentHumans? " + AIDebug.FormatP(ContinentOwnershipHumans);

        if (_player.currentAI.focus == AI.Focus.agressive)
            return new AIParam<Country>(country, 20f * ContinentOwnership + 10f * ContinentOwnershipOthers + 1f, debug);
        if (_player.currentAI.focus == AI.Focus.continents)
            return new AIParam<Country>(country, 20f * ContinentOwnership + 5f * ContinentOwnershipOthers + 1f, debug);
        if (_player.currentAI.focus == AI.Focus.defensive)
            return new AIParam<Country>(country, 5f * ContinentOwnership + 20f * ContinentOwnershipOthers + 1f, debug);

        if (_player.currentAI.focus == AI.Focus.playerFriendly)
            return new AIParam<Country>(country, 10f * ContinentOwnership + 10f * ContinentOwnershipOthers - 20f * ContinentOwnershipHumans + 1f, debug);

        return new AIParam<Country>(country, Random.value);
    }

    protected override AIParam<Country> GetClaimUnitsCountry(Country country, params object[] args)
    {
        float MaxUnits = 0f;
        foreach (Country c in _player.countriesOwn)
        {
            MaxUnits = Mathf.Max(MaxUnits, c.units);
        }

        // Maps the unit share to a value from 1 to 2, where the strongest country scores 1 and
        // emptier ones approach 2. Example: 3 units against a maximum of 12 gives 2 - 0.25 = 1.75,
        // for a weight of 17.5.
        float unitsLowest = 1f - (country.units / MaxUnits) + 1f;

        string debug = "MaxUnitsAnyCountry " + MaxUnits + ", ";
        debug += "UnitsAmountP% " + AIDebug.FormatP((country.units / MaxUnits)) + ", ";
        debug += "units_lowest (1f-p%)+1" + unitsLowest;
        return new AIParam<Country>(country, 10f * unitsLowest, debug);
    }

    protected override Country[] GetClaimableCountries()
    {
        return base.GetClaimableCountries();
    }
}
