/*
 * Scores countries for the claim phase. GetClaimCountry weights a candidate by how much of its
 * continent this AI, the strongest other player and the strongest human hold. GetClaimUnitsCountry
 * favours our countries with fewer units relative to our largest stack. GetClaimableCountries
 * defers to the base class.
 */
using UnityEngine;

public class ZombieHumanAIClaim : AIClaim
{
    public ZombieHumanAIClaim(Player player) : base(player)
    {
    }

    protected override AIParam<Country> GetClaimCountry(Country country, params object[] args)
    {
        if (country == null)
        {
            Debug.LogWarning("Country is null");
        }

        float continentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float continentOthers = 0f;
        float continentHumans = 0f;

        // continentOthers covers every other player, humans included, so a strong human holding
        // raises both figures.
        foreach (Player player in GameManager.players)
        {
            if (!player.isAi)
            {
                continentHumans = Mathf.Max(continentHumans, _player.currentAI.helper.GetContinentOwnership(country.continent, player));
            }

            if (player != this._player)
            {
                continentOthers = Mathf.Max(continentOthers, _player.currentAI.helper.GetContinentOwnership(country.continent, player));
            }
        }

        string description = "Continent Bot " + AIDebug.FormatP(continentOwnership) + ", ";
        description += "ContinentOthers? " + AIDebug.FormatP(continentOthers) + ", ";
        description += "ContinentHumans? " + AIDebug.FormatP(continentHumans);

        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            // The + 1 gives a candidate a score of 1 rather than 0 when all the ownership figures
            // are 0.
            return new AIParam<Country>(country, 20f * continentOwnership + 10f * continentOthers + 1f, new object[]
            {
                description
            });
        }

        if (_player.currentAI.focus == AI.Focus.continents)
        {
            return new AIParam<Country>(country, 20f * continentOwnership + 5f * continentOthers + 1f, new object[]
            {
                description
            });
        }

        if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country, 5f * continentOwnership + 20f * continentOthers + 1f, new object[]
            {
                description
            });
        }

        if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // Human holdings subtract here. Own 0.5, others 0.5 and humans 0.5 give 5 + 5 - 10 + 1
            // = 1.
            return new AIParam<Country>(country, 10f * continentOwnership + 10f * continentOthers - 20f * continentHumans + 1f, new object[]
            {
                description
            });
        }

        // Default: Random
        return new AIParam<Country>(country, UnityEngine.Random.value, new object[0]);
    }

    protected override AIParam<Country> GetClaimUnitsCountry(Country country, params object[] args)
    {
        float unitsMaximum = 0f;
        foreach (Country country2 in _player.countriesOwn)
        {
            unitsMaximum = Mathf.Max(unitsMaximum, country2.units);
        }
        // This ranges from 1 for our largest stack up to nearly 2 for the smallest. With a maximum
        // of 8 units, a country with 2 units gives 2 - 0.25 = 1.75 and scores 17.5.
        float unitsLowest = (1f - (country.units / unitsMaximum)) + 1f;
        string description = "MaxUnitsAnyCountry " + unitsMaximum + ", ";
        description += "UnitsAmountP% " + AIDebug.FormatP(country.units / unitsMaximum) + ", ";
        description += "units_lowest (1f-p%)+1" + unitsLowest;
        return new AIParam<Country>(country, 10f * unitsLowest, new object[]
        {
            description
        });
    }

    protected override Country[] GetClaimableCountries()
    {
        return base.GetClaimableCountries();
    }
}
