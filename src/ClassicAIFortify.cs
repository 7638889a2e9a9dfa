/*
 * Scoring callbacks that drive the AI fortify phase from the AIFortify base. ShouldFortify weighs
 * whether to move at all. GetSourceCountry rates where units are taken from, GetTargetCountry
 * rates a destination for the source passed in args[0], and GetUnitsAmount rates a count given the
 * source and target in args. Each returns the candidate with a focus-weighted score and a debug
 * string, and an unknown focus gets a random score.
 */
using UnityEngine;

// Moves units moveable till next phase
public class ClassicAIFortify:AIFortify
{
	public ClassicAIFortify(Player player):base(player)
	{
	}
	
	/// <summary>
	/// Called for both true and false; for false each factor is inverted and floored at 0.1, so the
	/// two answers compete on mirrored scores.
	/// </summary>
	protected override AIParam<bool> ShouldFortify(bool doFortify, params object[] args)
	{
		int movableUnits=_player.currentAI.helper.GetMoveableUnits(_player);
		
		if(movableUnits==0)	// If we dont have units nothing to do ofcourse
		{
			return new AIParam<bool>(doFortify,0,"No units to foritfy");								
		}
		
		Country[] countriesOwn = _player.currentAI.helper.GetCountries(_player);
		int unitsOwn = 0;
		foreach(Country country in countriesOwn)
		{
			unitsOwn+=country.units;
		}		
	
		float scoreContinentOwn = _player.currentAI.helper.GetContinentOwnership(_player);
		float scoreChanceToLoseContinentNextPhase = _player.currentAI.helper.GetChanceContinentLoss(_player);
		// Movable units relative to the average units per owned country, with no upper cap: 6
		// movable with 20 units over 5 countries gives 6/4 = 1.5.
		float scoreMoreMovableThanAverage = movableUnits/((float)unitsOwn/(float)countriesOwn.Length);
		if(!doFortify)
		{
			scoreContinentOwn = Mathf.Max(0.1f,1f-scoreContinentOwn);
			scoreChanceToLoseContinentNextPhase = Mathf.Max(0.1f,1f-scoreChanceToLoseContinentNextPhase);
			scoreMoreMovableThanAverage = Mathf.Max(0.1f,1f-scoreMoreMovableThanAverage);
		}
		string debugMessage = "CntOwn.: "+AIDebug.FormatP(scoreContinentOwn)+", CntLoss: "+AIDebug.FormatP(scoreChanceToLoseContinentNextPhase)+", Moveable: "+AIDebug.FormatP(movableUnits);
		
		switch(_player.currentAI.focus)
		{
		case AI.Focus.agressive:
			return new AIParam<bool>(doFortify,10f*scoreContinentOwn+5f*scoreChanceToLoseContinentNextPhase+20f*scoreMoreMovableThanAverage,debugMessage);
		case AI.Focus.continents:
			return new AIParam<bool>(doFortify,10f*scoreContinentOwn+5f*scoreChanceToLoseContinentNextPhase+10f*scoreMoreMovableThanAverage,debugMessage);
		case AI.Focus.defensive:
			return new AIParam<bool>(doFortify,10f*scoreContinentOwn+10f*scoreChanceToLoseContinentNextPhase+10f*scoreMoreMovableThanAverage,debugMessage);
		case AI.Focus.playerFriendly:
			return new AIParam<bool>(doFortify,10f*scoreContinentOwn+10f*scoreChanceToLoseContinentNextPhase+10f*scoreMoreMovableThanAverage,debugMessage);
		default:
			return new AIParam<bool>(doFortify,UnityEngine.Random.value);
		}
	}
		
	protected override AIParam<Country> GetSourceCountry(Country country, params object[] args)
	{
		// A country must keep one unit, so one or fewer leaves nothing to move.
		if(country.units<=1) // Can't be a source of we don't have units to move
		{
			return new AIParam<Country>(country,0,"No units to move");	
		}
		// Countries facing enemies are never chosen as a source.
		if(country.CountEnemies>0) // Stop if we are getting attacked
		{
			return new AIParam<Country>(country,0,"Alreay enemies to concern itself with "+country.CountEnemies+"x");	
		}
		
// Scoring heuristics
		Country[] countries = _player.countriesOwn;
		// Largest enemy stack bordering any owned country, not just this one.
		float maxEnemyUnits=0;
		foreach(Country ownCountry in countries)
		{
			foreach(Country enemy in ownCountry.links)
			{	
				if(enemy.player!=_player)
				{
					maxEnemyUnits = Mathf.Max(maxEnemyUnits,enemy.units);
				}
			}
		}		
		
		// Lower enemy strength around this country means a higher score; the strength is scaled
		// down by 1.6.
		float scoreNoEnemies = 1f-_player.currentAI.helper.GetEnemyStrength(country)/1.6f;
		
		// Spare units measured against that largest enemy: 7 units against 4 gives 6/4 = 1.5.
		float scoreTooMuchUnitsAvailable = ( country.units - 1 ) / maxEnemyUnits;
		
		string debug = string.Empty;
		AIDebug.DebugFormat(ref debug,"noEnemeies",scoreNoEnemies,false);
		
		// Reevaluate our strength is someone is stronger than us near here
		AIDebug.DebugFormat(ref debug,"unitsSpare",scoreTooMuchUnitsAvailable,scoreTooMuchUnitsAvailable>0.5f);
		AIDebug.DebugFormat(ref debug,"maxEnemies",maxEnemyUnits,false);
		AIDebug.DebugFormat(ref debug,"unitsSpare",country.units - 1, country.units - 1>=2);
				
		float score = AIHelper.ScoreItems(scoreTooMuchUnitsAvailable,15f,scoreNoEnemies,10f);		
		return new AIParam<Country>(country,score,debug);
	}
	
	protected override AIParam<Country> GetTargetCountry(Country country, params object[] args)
	{
		// The source chosen earlier is passed as the first argument.
		Country sourceCountry = (Country)args[0];	
		Country targetCountry = country;	
		if(sourceCountry==targetCountry)
		{	
			return new AIParam<Country>(country,0,"Can't fortify to our own country");
		}
		// A destination with no enemy strength around it scores 0, so units are only sent toward
		// threatened countries.
		if(_player.currentAI.helper.GetEnemyStrength(country)==0f)
		{
			return new AIParam<Country>(country,0,"No enemies to attack from here");	
		}
		
// Scoring heuristics
		float allCount = 0;
		float enemyCount = 0;
		// allCount counts foreign neighbours; enemyCount counts those whose owner is not an AI.
		foreach(Country linkCountry in country.links)
		{
			if(linkCountry.player!=country.player)
			{
				allCount++;
				if(!linkCountry.player.isAi) // Count enemies and preffer those who are comp controlled
				{
					enemyCount++;
				}
			}
		}
		
		float scoreContinentOwnership = _player.currentAI.helper.GetContinentOwnership(country.continent,_player);
		float scoreDefeatPlayer = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
		float scoreBattleSuccess = _player.currentAI.helper.GetBattleSuccess(sourceCountry,country);
		float scoreisPlayer = enemyCount/allCount;
		
		string debug = country.name+" : NewContinentOwnership: "+AIDebug.FormatP(scoreContinentOwnership)+", battleDefeatPlayer : "+country.player.name+" > "+
										AIDebug.FormatP(scoreDefeatPlayer)+", Battle Success: "+AIDebug.FormatP(scoreBattleSuccess)+", isEnemyHuman: "+AIDebug.FormatP(scoreisPlayer);
		
		switch(_player.currentAI.focus)
		{
		case AI.Focus.agressive:
			return new AIParam<Country>(country,5f*scoreContinentOwnership+10f*scoreDefeatPlayer+15f*scoreBattleSuccess,debug);
		case AI.Focus.continents:
			return new AIParam<Country>(country,15f*scoreContinentOwnership+5f*scoreDefeatPlayer+10f*scoreBattleSuccess,debug);
		case AI.Focus.defensive:
			return new AIParam<Country>(country,5f*scoreContinentOwnership+15f*scoreDefeatPlayer+10f*scoreBattleSuccess,debug);
		case AI.Focus.playerFriendly:
			// Player-friendly subtracts the share of human neighbours, steering reinforcements
			// away from them.
			return new AIParam<Country>(country,10*scoreContinentOwnership+5f*scoreDefeatPlayer+5f*scoreBattleSuccess-15f*scoreisPlayer,debug);
		default:
			return new AIParam<Country>(country,UnityEngine.Random.value);
		}
	}
	/// <summary>
	/// Favours moving the target's share of the combined danger. For example, danger 0.5 at A and
	/// 1.5 at B, with A holding 9 units, gives 8 × 0.75 = 6 ideal; moving 4 scores 10 × (1 - 2/8) =
	/// 7.5.
	/// </summary>
	protected override AIParam<int> GetUnitsAmount(int units, params object[] args)
	{
		Country countryA = (Country)args[0];
		Country countryB = (Country)args[1];
	// Scoring heuristics
		float maxMoveable = countryA.units-1;
		float countryADanger = _player.currentAI.helper.GetEnemyStrength(countryA)+_player.currentAI.helper.GetBorderWeakness(countryA);
		float countryBDanger = _player.currentAI.helper.GetEnemyStrength(countryB)+_player.currentAI.helper.GetBorderWeakness(countryB);
		float idealUnitsToMove = (countryBDanger/(countryADanger + countryBDanger))*maxMoveable;
		
		float scoreIdeal = 1f-Mathf.Abs(idealUnitsToMove-units)/(countryA.units-1);
		
		string debug = string.Empty;
		AIDebug.DebugFormat(ref debug,"idealUnits",Mathf.RoundToInt(idealUnitsToMove),false);
		AIDebug.DebugFormat(ref debug,"ideal",scoreIdeal,scoreIdeal>0.6f);
		AIDebug.DebugFormat(ref debug,"maxUnits",maxMoveable,false);
		AIDebug.DebugFormat(ref debug,"dangerA",_player.currentAI.helper.GetEnemyStrength(countryA),false);
		AIDebug.DebugFormat(ref debug,"dangerB",_player.currentAI.helper.GetEnemyStrength(countryB),false);
		
		return new AIParam<int>(units,10f*scoreIdeal,debug);
	}
}
