/*
 * The tvOS implementation of iLocalyticsUnity, where most members are empty bodies, plus a static
 * helper that joins string arrays with DATA_SPLITTER.
 */
using UnityEngine;
using System.Collections.Generic;


public class LA_TVOS : iLocalyticsUnity {

	public const char DATA_SPLITTER 					= '|';
	public void Init() {}
	public void AppResume() {}
	public void AppPause() {}
	
	//Custom Demantions
	public void SetCustomDimension (int dimension, string value) {}
	
	
	//Identifiers
	public void SetIdentifier(string identifier, string value) {}
	
	
	public void SetCustomerId(string id) {}
	public void SetCustomerFirstName(string value) {}
	public void SetCustomerLastName(string value) {}
	public void SetCustomerFullName(string value) {}
	public void SetCustomerEmail(string value) {}
	

	public void TagScreen(string value) {
	}
	
	public void TagEvent(string eventName, Dictionary<string, string> attributes = null) {
		// A null attributes dictionary returns before any keys or values are collected.
		if(attributes == null) {
			return;
		}



		List<string> keys 					= new List<string> ();
		List<string> values 				= new List<string> ();
		
		foreach (var pair in attributes) {
			keys.Add(pair.Key);
			values.Add(pair.Value);
		}
	}

	/// <summary>
	/// Puts DATA_SPLITTER only between elements, so {"a","b","c"} gives "a|b|c"; null and empty
	/// arrays both give an empty string, and a null element adds nothing, so {"a",null} gives "a|".
	/// </summary>
	public static string SerializeArray(string[] array) {
		if (array == null) {
			return string.Empty;
		} else if (array.Length == 0) {
			return string.Empty;
		}
		
		
		
		string data = string.Empty;
		for (int i = 0, l = array.Length; i < l; i++) {
			
			if (i != 0) {
				data += DATA_SPLITTER;
			}
			
			data += "" + array [i];
		}
		
		return data;
	}
	
	
	
}
