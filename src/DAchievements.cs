/*
 * Tracks one achievement's progress in the persistent Settings store under keys built from id, and
 * reports completion to Google Play and Game Center. Each update first reloads the stored value,
 * so separate instances with the same id stay in step. AddUniqueItem and IncrementAchievement both
 * lead into SetAchievementValue, which clamps and saves the value and, once it reaches
 * valueToUnlock, calls UnlockAchievement and then UnlockOnServer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class DAchievements {
	public enum UniqueItemAchievementCondition { UseCountOfItems, UseValueOfSingleItem }




	public string id;
	public string idGooglePlay;
	public string idApple;
	public int valueToUnlock;
	public int currentValue;
	/// <summary>
	/// Held only in memory on this instance and never saved, so it starts false on each new
	/// instance.
	/// </summary>
	bool unlockedOnGooglePlay;
	bool unlockedOnGameCenter;
	Dictionary<string,int> uniqueItems;


	/// <summary>
	/// Reads the in-memory value, which is current only after a call that reloads it from Settings.
	/// </summary>
	public bool IsUnlocked() { return currentValue >= valueToUnlock; }
	public bool IsUnlockedOnServer() { return unlockedOnGooglePlay; }


	/// <summary>
	/// Writes key:value pairs joined by commas, so {sword:2, shield:1} becomes "sword:2,shield:1";
	/// an empty dictionary gives an empty string.
	/// </summary>
	string GetLine (Dictionary<string,int> d){
		var sb = new StringBuilder();
		foreach(var pair in d) sb.Append(pair.Key).Append(":").Append(pair.Value).Append(',');
		string line = sb.ToString();
		line = line.TrimEnd(new[] {','});
		return line;
	}
	
	Dictionary<string,int> GetDict (string s){
		var d = new Dictionary<string,int>();
		if(s.Length > 0){
			// Splitting on both separators yields alternating keys and values, so the string must
			// hold whole key:value pairs.
			var a = s.Split(new[] {':',','}, System.StringSplitOptions.RemoveEmptyEntries);
			for(int i = 0; i < a.Length; i += 2){
				string key = a[i];
				string stringValue = a[i+1];
				int value = int.Parse(stringValue);
				
				// A repeated key adds its values, so "a:1,a:2" loads as {a:3}.
				if(d.ContainsKey(key)) d[key] += value;
				else d.Add(key, value);
			}
		}
		return d;
	}


	void GetLocalValue (){
		currentValue = Settings.Get<int>("ach_" + id, 0);
	}
	
	void GetLocalUniqueItems () {
		uniqueItems = GetDict(Settings.Get<string>("ach_" + id + "_UniqueItemDictionary", string.Empty));
	}
	
	void SetLocalUniqueItems (){
		Settings.Set<string>("ach_" + id + "_UniqueItemDictionary", GetLine(uniqueItems));
	}

	public void AddUniqueItem (string item, UniqueItemAchievementCondition condition = 0, bool changeEvenIfExistingValueGreater = false){
		// Reloads first so counts written by other instances are kept.
		GetLocalUniqueItems();
		if(uniqueItems == null) uniqueItems = new Dictionary<string, int>();
		if(!uniqueItems.ContainsKey(item)) uniqueItems.Add(item, 0);
		uniqueItems[item]++;
		SetLocalUniqueItems();
		
		// Example: stored {a:1}, adding "b" gives {a:1,b:1}; UseCountOfItems then sets 2 and
		// UseValueOfSingleItem sets 1.
		switch(condition){
		case UniqueItemAchievementCondition.UseCountOfItems:
			SetAchievementValue(uniqueItems.Count, changeEvenIfExistingValueGreater);
			break;
		case UniqueItemAchievementCondition.UseValueOfSingleItem:
			SetAchievementValue(uniqueItems[item], changeEvenIfExistingValueGreater);
			break;
		}
	}
	
	/// <summary>
	/// With conditionCheck false nothing is read, changed or saved.
	/// </summary>
	public void IncrementAchievement (int incrementValue = 1, bool conditionCheck = true) {
		if(conditionCheck){
			GetLocalValue();
			SetAchievementValue(currentValue + incrementValue);
		}
	}
	
	public void SetAchievementValue (int value, bool changeEvenIfExistingValueGreater = false, bool conditionCheck = true){
		if(conditionCheck){
			GetLocalValue();
			// An unchanged value skips both the save and the server unlock.
			if(value != currentValue){
				if(changeEvenIfExistingValueGreater) currentValue = value;
				else currentValue = Mathf.Max(currentValue, value);
				// Example: valueToUnlock 10, stored 7, value 12 gives max 12, clamped to 10,
				// saved, then unlocked.
				currentValue = Mathf.Min(currentValue, valueToUnlock);
				Settings.Set<int>("ach_" + id, currentValue);
				// Only the Google Play flag gates this, so the unlock repeats whenever the value
				// changes while that flag is false.
				if(currentValue >= valueToUnlock && !IsUnlockedOnServer()){
					UnlockAchievement();
				}
			}
		}
	}

	public void UnlockAchievement (){
		Settings.Set<int>("ach_" + id, Mathf.Max(currentValue, Settings.Get<int>("ach_" + id, 0)));
		UnlockOnServer();
	}

	public void UnlockOnServer () {
		if(RiskUser.HasGooglePlay) {
			// When not connected the flag stays false, so a later value change tries again.
			if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED){
				SA_Singleton<GooglePlayManager>.Instance.UnlockAchievementById(idGooglePlay);
				Debug.Log("Unlocked achievement on Play Games" + idGooglePlay);
				unlockedOnGooglePlay = true;
			} else {
				Debug.Log("Couldn't unlock on Play Games: " + idGooglePlay);
			}
		}
		if(RiskUser.HasGameCenter){
			if(GameCenterManager.IsPlayerAuthenticated){
				GameCenterManager.SubmitAchievement (100f, idApple, true);
				Debug.Log("Unlocked achievement on GameCenter" + idApple);
				unlockedOnGameCenter = true;
			} else {
				Debug.Log("Couldn't unlock on GameCenter: " + idApple);
			}
		}
	}
}
