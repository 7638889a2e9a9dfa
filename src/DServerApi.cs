/*
 * Wraps one named server endpoint. Call matches positional values to the required parameter names,
 * then to the optional ones, and passes the result to Server.Get. OnServerLoaded stores the reply
 * and invokes the caller's delegate. The helpers then read that stored reply by key. The callback
 * and the reply are per-instance fields, so a second Call on the same instance replaces the
 * callback that will be invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class DServerApi
{
	public enum eCacheOffline
	{
		Always,
		Never,
		Special,
		Latest,
	}
	public string id;
	public string[] paramters;
	public string[] optionalParamters;
	public eCacheOffline cacheOffline;

	public delegate void delegateLoaded(DServerApi item, int error);
	private delegateLoaded OnLoadedCall;
	private Dictionary<string, object> loadedData;

	// Shorthand
	public void Call(params object[] values)
	{
		Call(null, values);
	}

	// Longhand
	public void Call(delegateLoaded OnLoadedCall, params object[] values)
	{
		this.OnLoadedCall = OnLoadedCall;
		// The value count must lie between the required count and the required plus optional
		// count; with 2 required and 1 optional, only 2 or 3 values pass.
		if (values.Length < paramters.Length || values.Length > paramters.Length + optionalParamters.Length) {
			Debug.LogError("'" + id + "'.Call() got " + values.Length + " values, but we expected: " + string.Join(", ", paramters) + ". Optional: " + string.Join(", ", optionalParamters));
			return;
		}

		// Create a dictionary from the values array
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Values past the required names fill the optional names in order; with 2 required, value
		// index 2 maps to optionalParamters[0].
		for (int i = 0; i < values.Length; i++) {
			if (i < paramters.Length)
				parameters.Add(paramters[i], values[i]);
			else
				parameters.Add(optionalParamters[i - paramters.Length], values[i]);
		}
		Server.Get(this, parameters, OnServerLoaded);
	}

	// Shorthand
	public void Call(Dictionary<string, object> parameters)
	{
		// Passes no handler to Server.Get, unlike the other overloads, so OnServerLoaded is not
		// the completion here.
		Server.Get(this, parameters, null);
	}

	// Longhand
	public void Call(delegateLoaded OnLoadedCall, Dictionary<string, object> parameters)
	{
		this.OnLoadedCall = OnLoadedCall;
		Server.Get(this, parameters, OnServerLoaded);
	}

	private void OnServerLoaded(Dictionary<string, object> value, int error)
	{
		// Check if we returned a sub-object which can happen a lot.
		if (value != null && value.Count == 1) {
			Dictionary<string, object> subObject = null;
			foreach (KeyValuePair<string, object> item in value) {
				subObject = item.Value as Dictionary<string, object>;
			}
			if (subObject != null)
				value = subObject;
		}

		loadedData = value;
		if (OnLoadedCall != null)
			OnLoadedCall(this, error);
	}

	// Helpers
	public bool isOk {
		get {
			// ToUpper makes the status check case-insensitive, so "ok" also counts.
			if (loadedData != null && ContainsKey("status") && GetItem("status").ToString().ToUpper() == "OK")
				return true;
			return false;
		}
	}

	public bool ContainsKey(string key)
	{
		if (loadedData != null)
			return loadedData.ContainsKey(key);
		return false;
	}

	public List<object> GetList(string key)
	{
		if (!loadedData.ContainsKey(key)) {
			Debug.LogWarning("The key '" + key + "' does not exist inside '" + id + "'");
			return new List<object>(0);
		}

		List<object> value = loadedData[key] as List<object>;
		// A value that is not a list is wrapped in a one-item list instead of being cast.
		if (value == null) {
			Debug.LogWarning("The key '" + key + "' inside '" + id + "' is not a collection. Returning single item");
			List<object> singleObject = new List<object>();
			singleObject.Add(GetItem(key));
			return singleObject;
		}

		return (List<object>)loadedData[key];
	}

	private object GetItem(string key)
	{
		if (!ContainsKey(key)) {
			Debug.LogError("The key '" + key + "' does not exist inside '" + id + "'");
			return null;
		}
		return loadedData[key];
	}

	public T GetItem<T>(string key)
	{
		if (loadedData == null) {
			Debug.Log("null!!, Get <T> of '" + key + "'");
		}

		// A missing key and a null value both yield default(T).
		if (!ContainsKey(key))
			return default(T);
		if (loadedData[key] == null)
			return default(T);
		return ((T)loadedData[key]);
	}

	public string[] Keys {
		get {
			return loadedData.Keys.ToArray();
		}
	}
}
