// Stand-in for the native plug-in's IOSNativeUtility. There is no App Store here: the rating page
// that would open is printed.
using UnityEngine;

public class IOSNativeUtility
{
	public static void RedirectToAppStoreRatingPage()
	{
		Debug.Log("IOSNativeUtility: opens the App Store rating page");
	}
}
