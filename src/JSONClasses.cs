/*
 * Plain data classes hold analytics hit settings, translated text and tutorial or news entries,
 * with static properties that read live game, network and user state. DTracking fills Google
 * Analytics v4 hit builders from its own fields, the caller's dimension and metric arrays and
 * fixed slot 9 values, then hands them to GoogleAnalyticsV4.instance. DTranslation returns the
 * string matching a static language shared by every instance, with placeholder substitution and
 * comma-separated access. DTutorial and DNews reuse that text lookup and add their own fields. For
 * timing, StartTiming must come before EndTiming; otherwise GetTimeSpan returns a sentinel.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Google.Cast.RemoteDisplay;

public class DTracking {

	/// <summary>
	/// Enforces the timing order: EndTiming only records an end after StartTiming has run.
	/// </summary>
	private enum TimingStatus
	{
		NotStarted,
		Started,
		Finished
	};

	public string id;
	public string screenName;
	public string eventCategory;
	public string eventAction;
	public string eventLabel;
	public long eventValue;
	public bool isTimed;
	public DimensionIndexes[] dimensionIndexs;
	public MetricIndexes[] metrics;
	private DateTime timeStart;
	private DateTime timeEnd;
	private TimingStatus timingStatus;

	/// <summary>
	/// Static, so one value is shared by every instance; it starts as the text "null", not a null
	/// reference.
	/// </summary>
	static public string PreviousScreen = "null";


	/// <summary>
	/// Calling this again restarts the timing, even after it finished, because the start time and
	/// status are overwritten.
	/// </summary>
	public void StartTiming()
	{
		timeStart = DateTime.Now;
		timingStatus = TimingStatus.Started;
	}

	public void EndTiming()
	{
		// A second EndTiming call is ignored, so timeEnd keeps the first recorded end.
		if (timingStatus == TimingStatus.Started)
		{
			timeEnd = DateTime.Now;
			timingStatus = TimingStatus.Finished;
		}
	}

	public TimeSpan GetTimeSpan()
	{
		if (isTimed && timingStatus == TimingStatus.Finished)
		{
			return timeEnd - timeStart;
		}
		else
		{
			// TimeSpan.MinValue is returned when isTimed is false or timing did not finish, so
			// callers must check for it before using the span.
			return TimeSpan.MinValue;
		}
	}


	//----------------- REUSABLE CUSTOM DIMENSIONS---------------


	//Chromecast Properties

	static public string CastDeviceCount
	{
		get
		{
			// Returns an empty string rather than "0" when the device list is null.
			return UIManagerCast.castDevices != null ? UIManagerCast.castDevices.Count.ToString() : string.Empty;
		}
	}

	
	static public string CastConnected
	{
		get
		{
			return UIManagerCast.isConnected.ToString();
		}
	}



	static public string GameType
	{
		get
		{
			// A tutorial game reports "tutorial" whatever setupGameType holds.
			return Settings.isTutorialGame ? "tutorial" : Config.setupGameType.ToString();
		}
	}


	static public string CurrentMap
	{
		get
		{
			return PackManager.map != null ? PackManager.map.id : string.Empty;
		}
	}


	static public string RoomID
	{
		get
		{
			return NetworkManager.room != null ? NetworkManager.room.name : string.Empty;
		}
	}


	static public int CardCount
	{
		get
		{
			// Every link of the chain is null-checked, so a missing game, player or card list
			// yields 0, the same as an empty hand.
			return GameManager.game != null && GameManager.game.devicePlayer != null && GameManager.game.devicePlayer.cards != null ? GameManager.game.devicePlayer.cards.Count: 0;
		}
	}


	static public int CountryCount
	{
		get
		{
			return GameManager.game != null && GameManager.game.devicePlayer != null && GameManager.game.devicePlayer.countriesOwn != null ? GameManager.game.devicePlayer.countriesOwn.Length : 0;
		}
	}


	static public int UnitCount
	{
		get
		{
			return GameManager.game != null && GameManager.game.devicePlayer != null ? GameManager.game.devicePlayer.totalUnits : 0;
		}
	}


	static public int TurnsPassed
	{
		get
		{
			return GameManager.game != null ? GameManager.game.turnsPassed : 0;
		}
	}


	static public string PlayerPosition
	{
		get
		{
			// Gives the local user's 1-based place in GameManager.players: a match at the third
			// entry returns "3". Returns "-1" when the list is null or holds no match.
			if (GameManager.players != null)
			{
				int order = 1;
				
				foreach (Player _player in GameManager.players)
				{
					if (_player.userId == RiskUser.UserID)
					{
						return order.ToString();
					}
						
					order++;
				}
			}
				
			return (-1).ToString();
		}
	}


	static public string isHost
	{
		get
		{
			return NetworkManager.isHost.ToString();
		}
	}


	static public string IsPremium
	{
		get
		{
			return RiskUser.IsPremium.ToString();
		}
	}


	static public string UserID
	{
		get
		{
			return RiskUser.UserID.ToString();
		}
	}




	/// <summary>
	/// Slot 9 always gets the device model as a dimension and the token count as a metric, set
	/// before the caller's entries.
	/// </summary>
	public void LogScreen(Dimension[] dimensions = null, Metric[] metrics = null)
	{
		AppViewHitBuilder screenViewBuilder = new AppViewHitBuilder();
		
		screenViewBuilder.SetScreenName(screenName);
		
		screenViewBuilder.SetCustomDimension(9, SystemInfo.deviceModel);
		screenViewBuilder.SetCustomMetric(9, Settings.tokens);

		if (dimensions != null)
		{
			for (int index1 = 0; index1 < dimensions.Length; index1 ++ )
			{
				// Convert.ToInt32 turns the index value into its number, and that number is the
				// custom dimension slot.
				screenViewBuilder.SetCustomDimension(Convert.ToInt32(dimensions[index1].dIndexes), dimensions[index1].dValue);	
			}
		}

		if (metrics != null)
		{
			for (int index2 = 0; index2 < metrics.Length; index2 ++ )
			{
				screenViewBuilder.SetCustomMetric(Convert.ToInt32(metrics[index2].mIndexes), metrics[index2].mValue);	
			}
		}

		
		GoogleAnalyticsV4.instance.LogScreen(screenViewBuilder);
	}

	public void LogScreen(params Dimension[] dimensions)
	{
		LogScreen(dimensions, null);
	}



	public void LogEvent(string category = null, string action = null, string label = null, Dimension[] dimensions = null, Metric[] metrics = null)
	{
		EventHitBuilder eventBuilder = new EventHitBuilder();

		// Only null arguments fall back to the instance fields, so an empty string still replaces
		// the stored value.
		eventBuilder.SetEventCategory(category != null ? category : eventCategory);
		eventBuilder.SetEventAction(action != null ? action : eventAction);
		eventBuilder.SetEventLabel(label != null ? label : eventLabel);

		eventBuilder.SetCustomDimension(9, SystemInfo.deviceModel);
		eventBuilder.SetCustomMetric(9, Settings.tokens);

		if (dimensions != null)
		{
			for (int index1 = 0; index1 < dimensions.Length; index1 ++ )
			{
				eventBuilder.SetCustomDimension(Convert.ToInt32(dimensions[index1].dIndexes), dimensions[index1].dValue);	
			}
		}
		
		if (metrics != null)
		{
			for (int index2 = 0; index2 < metrics.Length; index2 ++ )
			{
				eventBuilder.SetCustomMetric(Convert.ToInt32(metrics[index2].mIndexes), metrics[index2].mValue);
			}
		}

		GoogleAnalyticsV4.instance.LogEvent(eventBuilder);
	}

	/// <summary>
	/// Forwards with metrics set to null, so only the given dimensions and the fixed slot 9 values
	/// are sent.
	/// </summary>
	public void LogEvent(string category, string action, string label, params Dimension[] dimensions)
	{
		LogEvent(category, action, label, dimensions, null);
	}



	public void LogException(string[] dimensions = null, string[] metrics = null)
	{
		ExceptionHitBuilder exceptionBuilder = new ExceptionHitBuilder();
	}



	public void LogTiming(string[] dimensions = null, string[] metrics = null)
	{
		TimingHitBuilder timingBuilder = new TimingHitBuilder();
	}





	//Track purchases
	public void TrackPurchase(string name, string SKU, string transactionID, string affiliation, double price, string currencyCode, string[] dimensions = null, string[] metrics = null)
	{
		// Sends a transaction hit, then an item hit, both carrying the same transactionID.
		// Quantity is fixed at 1, so price is used as both revenue and unit price. The item
		// category comes from eventCategory.
		TransactionHitBuilder trackTransaction = new TransactionHitBuilder();
		trackTransaction.SetTransactionID(transactionID);
		trackTransaction.SetAffiliation(affiliation);
		trackTransaction.SetRevenue(price);
		trackTransaction.SetCustomDimension(9, SystemInfo.deviceModel);

		ItemHitBuilder trackItem = new ItemHitBuilder();
		trackItem.SetTransactionID(transactionID);
		trackItem.SetName(name);
		trackItem.SetSKU(SKU);
		trackItem.SetCategory(eventCategory);
		trackItem.SetPrice(price);
		trackItem.SetCurrencyCode(currencyCode);
		trackItem.SetQuantity(1);
		trackItem.SetCustomDimension(9, SystemInfo.deviceModel);
		
		GoogleAnalyticsV4.instance.LogTransaction(trackTransaction);	
		GoogleAnalyticsV4.instance.LogItem(trackItem);
	}





}


public class DTranslation {
	
	public enum eLanguage {
		en,
		fr,
		de,
		es,
		it
	};
	
	/// <summary>
	/// Shared by every DTranslation, so changing it switches copy for all entries at once.
	/// </summary>
	static public eLanguage language = eLanguage.en;
	
	public string id;
	public string en;
	public string de;
	public string fr;
	public string es;
	public string it;
	
	/// <summary>
	/// Can return null when the field for the current language was never set.
	/// </summary>
	public string copy {
		get {
			if (language == eLanguage.en) return en;
			else if (language == eLanguage.fr) return fr;
			else if (language == eLanguage.de) return de;
			else if (language == eLanguage.es) return es;
			else if (language == eLanguage.it) return it;
			else return string.Empty;
		}
	}



	/// <summary>
	/// Replaces "{0}", "{1}" and so on by position: "Attack {0} with {1}" with ("Peru", 3) gives
	/// "Attack Peru with 3". A placeholder with no matching argument is left unchanged, and a null
	/// argument throws on ToString.
	/// </summary>
	public string Vars(params object[] args) {
		if (args == null || args.Length == 0) {
			return copy;
		}
		string str = copy;
		for (int i = 0; i < args.Length; i++) {
			str = str.Replace("{" + i + "}", args[i].ToString());
		}
		return str;
	}

	public string ListVars(List<string> args) {
		return Vars(args.ToArray());
	}
	
	/// <summary>
	/// Splits copy on commas: for "North, South", index 1 gives "South", and index 5 returns the
	/// whole untrimmed copy. A negative index throws.
	/// </summary>
	public string this[int idx] {
		get {
			string[] _s = copy.Split(',');
			if (idx < _s.Length) return _s [idx].Trim();
			else return copy;
		}
	}
	
	public string[] ToArray() {
		return copy.Split(',').Select(p => p.Trim()).ToList().ToArray();
	}
	
	/// <summary>
	/// Starts from the current-language copy, which is kept only if lang is outside the declared
	/// enum values.
	/// </summary>
	public string GetCopy(DTranslation.eLanguage lang) {
		
		string langCopy = copy;
		
		switch (lang) {
			
		case DTranslation.eLanguage.en:
			langCopy = en;
			break;
			
		case DTranslation.eLanguage.de:
			langCopy = de;
			break;
			
		case DTranslation.eLanguage.fr:
			langCopy = fr;
			break;
			
		case DTranslation.eLanguage.es:
			langCopy = es;
			break;
			
		case DTranslation.eLanguage.it:
			langCopy = it;
			break;
		}
		
		return langCopy;
	}

	static public string GetPlatformAction(bool uppercase) {
		// Takes entry 2 for uppercase and entry 0 otherwise, so platformActions must hold at least
		// three comma-separated parts.
		return Data.copy.platformActions.ToArray()[uppercase ? 2 : 0];
	}

}


public class DTutorial : DTranslation
{
	public enum eInteraction {
		tap,
		tapTerritory_player,
		doubleTapTerritory_player,
		panMap,
		deployTroops
	}
	
	public enum eArrowPoints {
		hide,
		up,
		down,
		left,
		right
	}
	
	/// <summary>
	/// The numbers give a direction: top is 1, center is 0 and bottom is -1.
	/// </summary>
	public enum eGuidePosition : int {
        top = 1,   
        center = 0,
		bottom = -1
	}
	
	public string nextTutorial;
	public eInteraction interaction;
	public eGuidePosition guidePosition;
	public string target;
	public eArrowPoints arrowPoints;
	public float delay;
	
	/// <summary>
	/// Stored in Settings under "seen_" plus id, apart from HasBeenSeen, which lives only in
	/// memory.
	/// </summary>
	private bool seen {
		get {
			// check the local settings
			return Settings.Get<bool>("seen_" + this.id);
		}
		set {
			Settings.Set<bool>("seen_" + this.id, value);
		}
	}
	
	/// <summary>
	/// Set by SetSeen and cleared for every entry by ResetAllTutorials; neither touches the stored
	/// setting.
	/// </summary>
	public bool HasBeenSeen { get; private set; }
	
	public void SetSeen() {
		this.HasBeenSeen = true;
	}
	
	public static void ResetAllTutorials(){
		// Relies on Data.tutorial being loaded, because a null array throws here.
		for (int i = 0; i < Data.tutorial.Length; ++i){
			Data.tutorial[i].HasBeenSeen = false;
		} 
	}
	
}


/// <summary>
/// A translated entry that also carries a category string.
/// </summary>
public class DNews : DTranslation
{
	public string category;
}
