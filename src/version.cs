/*
 * Holds constant build metadata and derives from it a build number, a short public version and a
 * readable age since the build date.
 */
using UnityEngine;
using System;

public static class Version {
	public const string name = "alex.builder";
	public const string version = "1.17.54.419";
	public const string identifier = "com.ralrelia.riskbigscreen";
	public const string scriptSymbols = "Chromecast;RELEASE";
	public static DateTime date = new DateTime (2018, 5, 4, 18, 12, 9);
	
	public static TimeSpan age {
		get {
			return DateTime.Now.Subtract (date);
		}
	}
	
	public static int versionBuild {
		get {
			string[] splitvers = version.Split ('.');
			if (splitvers.Length >= 4) {
				return int.Parse (splitvers [3]);
			}
			// No build count, probably dev build
			return 0;
		}
	}

	public static string versionPublic {
		get {
			string[] splitvers = version.Split ('.');
			if (splitvers.Length >= 4) {
				return splitvers [0] + "." + splitvers [1];
			}
			// No build count, probably dev build
			return version;
		}
	}

	public static string ageString {
		get {
			// Each threshold is strictly greater than, so 20 days gives "2 weeks" by integer
			// division. Exactly 1 day falls through to hours, and exactly 1 minute gives "now".
			if (age.Days > 7) {
				return Mathf.Floor (age.Days / 7) + " weeks";
			} else if (age.Days > 1) {
				return age.Days + " days";
			} else if (age.Hours > 1) {
				return age.Hours + " hours";
			} else if (age.Minutes > 1) {
				return age.Minutes + " minutes";
			} else {
				return "now";
			}
		}
	}
}
