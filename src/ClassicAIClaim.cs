/*
 * Scores countries for the classic AI's claiming. GetClaimCountry weighs a country by how much of
 * its continent this player, its strongest rival and the strongest human own, shaped by the AI
 * focus. GetClaimUnitsCountry favours the player's own countries with the fewest units, and
 * GetClaimableCountries keeps the base candidate list.
 */
using UnityEngine;

public class ClassicAIClaim : AIClaim {

	public ClassicAIClaim(Player player) : base(player) {}

    protected override AIParam<Country> GetClaimCountry(Country country, params object[] args) {
        if(country == null)
            Debug.LogWarning("Country is null");
        
        float continentOwnBot = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);

        float maxOtherPlayer = 0f;
        float maxHuman = 0f;
        // maxHuman is updated before the self-skip, so it includes this player when it is not an
        // AI; maxOtherPlayer covers only the other players.
        foreach (Player player in GameManager.players) {
            if (!player.isAi)
                maxHuman = Mathf.Max(maxHuman, _player.currentAI.helper.GetContinentOwnership(country.continent, player));

            if (player == _player) continue;
            maxOtherPlayer = Mathf.Max(maxOtherPlayer, _player.currentAI.helper.GetContinentOwnership(country.continent, player));
        }

        string dt = "Continent Bot " + AIDebug.FormatP(continentOwnBot) + ", ";
        dt += "ContinentOthers? " + AIDebug.FormatP(maxOtherPlayer) + ", ";
        dt += "ContinentHumans? " + AIDebug.FormatP(maxHuman);
        
        if (_player.currentAI.focus == AI.Focus.agressive) {
            // Each focus adds 1 as a base; player-friendly also subtracts 20 × the strongest
            // human's share.
            return new AIParam<Country>(country, (20 * continentOwnBot) + (10 * maxOtherPlayer) + 1, dt);
        } else if (_player.currentAI.focus == AI.Focus.continents) {
            return new AIParam<Country>(country, (20 * continentOwnBot) + (5 * maxOtherPlayer) + 1, dt);
        } else if (_player.currentAI.focus == AI.Focus.defensive) {
            return new AIParam<Country>(country, (5 * continentOwnBot) + (20 * maxOtherPlayer) + 1, dt);
        } else if (_player.currentAI.focus == AI.Focus.playerFriendly) {
            return new AIParam<Country>(country, (10 * continentOwnBot) + (10 * maxOtherPlayer) - (20 * maxHuman) + 1, dt);
        }

        return new AIParam<Country>(country, UnityEngine.Random.value);
    }

    protected override AIParam<Country> GetClaimUnitsCountry(Country country, params object[] args) {
        // For example, with a maximum of 8 units, a country with 2 gets p = 0.75 and weight 17.5,
        // while the fullest country gets 10.
        float maxUnits = 0;
        foreach(Country c in _player.countriesOwn) {
            maxUnits = Mathf.Max(maxUnits, c.units);
        }
        float p = 1f - (country.units / maxUnits);

        string dt = "MaxUnitsAnyCountry " + maxUnits + ", ";
        dt += "UnitsAmountP% " + AIDebug.FormatP(country.units / maxUnits) + ", ";
        dt += "units_lowest (1f-p%)+1" + (p + 1);

        return new AIParam<Country>(country, (p + 1) * 10, dt);
    }

    protected override Country[] GetClaimableCountries() {
        return base.GetClaimableCountries();
    }

}
