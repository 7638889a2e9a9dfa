// Stand-in for the Facebook SDK's FB (Facebook.Unity): its app events. No Facebook is reached here:
// the app activation and the purchases logged are printed.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static void ActivateApp()
		{
			Debug.Log("FB: app activated");
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			List<string> pairs = new List<string>();
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> pair in parameters)
				{
					pairs.Add(pair.Key + "=" + pair.Value);
				}
			}
			Debug.Log("FB: purchase " + logPurchase + " " + currency + (pairs.Count > 0 ? " {" + string.Join(", ", pairs.ToArray()) + "}" : string.Empty));
		}
	}
}
