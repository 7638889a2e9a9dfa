using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * 
 * Helper class for to call Android natives methods in propper way/
 * It pools all availible natives and runs the calls on the UI thread.
 * 
 **/
public class LA_ProxyPool {

	private static Dictionary<string, AndroidJavaObject> pool = new Dictionary<string, AndroidJavaObject>();

	/**
	 * Calls a static java method on the UI thread
	 * 
	 * @param className - java class name
	 * @parm methodName - java method name 
	 * @parm ars - list of methods arguments 
	 **/
	public static void CallStatic(string className, string methodName, params object[] args)  {
		
		// Other platforms return silently, so these calls are no-ops there.
		if (Application.platform != RuntimePlatform.Android) {
			return;
		}


		try {


			AndroidJavaObject bridge;
			
			// One bridge per class name is created and kept in the static pool for the rest of the
			// process.
			if(pool.ContainsKey(className)) {
				bridge = pool[className];
			} else {
				bridge = new AndroidJavaObject(className);
				pool.Add(className, bridge);
			}
			
			
			AndroidJavaClass jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
			
			// Runs later on the UI thread, so exceptions thrown there are not caught by this try.
			jo.Call("runOnUiThread", new AndroidJavaRunnable(() => {
				bridge.CallStatic(methodName, args);
			}));
		} catch (Exception ex) {
			// Failures are only logged; the caller is not told.
			Debug.LogWarning(ex.Message);
		}
	}
	
}
