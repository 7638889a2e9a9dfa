// Stand-in for Google Analytics for Unity's GoogleAnalyticsV4 (the tracker object). Nothing is sent
// anywhere: every hit is recorded in hits (a test may read them) and printed.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4
{
	public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	/// <summary>
	/// The hits logged so far, each as its kind and fields, e.g. "screen screenName=home cd9=...".
	/// </summary>
	public readonly List<string> hits = new List<string>();

	private string userId;

	public void SetUserIDOverride(string userID)
	{
		userId = userID;
		Debug.Log("GoogleAnalyticsV4: user id " + userID);
	}

	public void LogScreen(AppViewHitBuilder builder)
	{
		Record("screen", builder);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		Record("event", builder);
	}

	public void LogTransaction(TransactionHitBuilder builder)
	{
		Record("transaction", builder);
	}

	public void LogItem(ItemHitBuilder builder)
	{
		Record("item", builder);
	}

	private void Record(string kind, object builder)
	{
		string hit = kind + " " + builder + (string.IsNullOrEmpty(userId) ? string.Empty : " uid=" + userId);
		hits.Add(hit);
		Debug.Log("GoogleAnalyticsV4: " + hit);
	}
}
