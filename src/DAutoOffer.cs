/*
 * Defines an automatic purchase offer shown after set game counts, with per-store thresholds, a
 * percentage, copy keys and product ids. The lookups here read the Google fields, and title and
 * description resolve through Data.copy.
 */
using UnityEngine;

public class DAutoOffer {
	public string id;
	public int[] gamesPlayedApple;
	public int[] gamesPlayedGoogle;
	public int percentageApple;
	public int percentageGoogle;
	public int duration;
	public string title;
	public string description;
	public string iapApple;
	public string iapGoogle;





	/// <summary>
	/// True when any threshold other than -1 is at or below gamesCount; [5,10,-1] with 7 gives
	/// true.
	/// </summary>
	public bool IsValid (int gamesCount){
		bool valid = false;
		var platformGamesPlayed = GetGamesPlayedPlatform();
		foreach(var g in platformGamesPlayed) if(g != -1 && gamesCount >= g) { valid = true; break; }
		return valid;
	}
	
	public bool IsExact (int gamesCount){
		bool valid = false;
		var platformGamesPlayed = GetGamesPlayedPlatform();
		foreach(var g in gamesPlayedGoogle) if(g != -1 && gamesCount == g) { valid = true; break; }
		return valid;
	}

	/// <summary>
	/// Returns the threshold value itself from the last match in array order, so [5,10] with 12
	/// gives 10; no match gives -1.
	/// </summary>
	public int GetTier(int gamesCount){
		int tierIndex = -1;
		foreach(int i in gamesPlayedGoogle){
			if(i != -1 && gamesCount >= i) tierIndex = i;
		}
		
		return tierIndex;
	}
	
	public int[] GetGamesPlayedPlatform(){
		int[] ar = gamesPlayedApple;
		ar = gamesPlayedGoogle;
		return ar;
	}
	
	public int GetPercentage () {
		int pg = percentageApple;
		pg = percentageGoogle;
		return pg;
	}
	
	public string GetTitle() { return Data.copy[title].copy; }
	public string GetDescription() { return Data.copy[description].copy; }

	public DIap GetIAP () {
		DIap d = DIap.GetIAPFromID(iapGoogle);
		
		return d;
	}

	/// <summary>
	/// Returns an empty string when no product matches iapGoogle.
	/// </summary>
	public string GetSKU (){
		string s = string.Empty;
		var p = DIap.GetIAPFromID(iapGoogle);
		if(p != null) s = p.sku;
		return s;
	}
}
