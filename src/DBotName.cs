/*
 * Holds a single bot display name, defaulting to an empty string.
 */
using UnityEngine;

public class DBotName {
	public string name = string.Empty;
}
