// Stand-in for the Localytics plug-in's bridges (the iLocalyticsUnity interface and its Android, iOS
// and editor bridges LA_Android, LA_IOS and LA_Editor; LA_TVOS and LocalyticsUnity are the game's
// own). No Localytics service is reached: every call is recorded in LA_Bridge.calls (a test may
// read them) and printed, with the bridge's platform.
using System.Collections.Generic;
using UnityEngine;

public interface iLocalyticsUnity
{
	void Init();
	void AppResume();
	void AppPause();

	void SetCustomDimension(int dimension, string value);
	void SetIdentifier(string identifier, string value);

	void SetCustomerId(string id);
	void SetCustomerFirstName(string value);
	void SetCustomerLastName(string value);
	void SetCustomerFullName(string value);
	void SetCustomerEmail(string value);

	void TagScreen(string value);
	void TagEvent(string eventName, Dictionary<string, string> attributes = null);
}

public abstract class LA_Bridge : iLocalyticsUnity
{
	/// <summary>
	/// The calls made so far, e.g. "Android TagScreen home".
	/// </summary>
	public static readonly List<string> calls = new List<string>();

	private readonly string platform;

	protected LA_Bridge(string platform)
	{
		this.platform = platform;
	}

	private void Record(string call)
	{
		calls.Add(platform + " " + call);
		Debug.Log("Localytics (" + platform + "): " + call);
	}

	public void Init() { Record("Init"); }
	public void AppResume() { Record("AppResume"); }
	public void AppPause() { Record("AppPause"); }

	public void SetCustomDimension(int dimension, string value) { Record("SetCustomDimension " + dimension + "=" + value); }
	public void SetIdentifier(string identifier, string value) { Record("SetIdentifier " + identifier + "=" + value); }

	public void SetCustomerId(string id) { Record("SetCustomerId " + id); }
	public void SetCustomerFirstName(string value) { Record("SetCustomerFirstName " + value); }
	public void SetCustomerLastName(string value) { Record("SetCustomerLastName " + value); }
	public void SetCustomerFullName(string value) { Record("SetCustomerFullName " + value); }
	public void SetCustomerEmail(string value) { Record("SetCustomerEmail " + value); }

	public void TagScreen(string value) { Record("TagScreen " + value); }

	public void TagEvent(string eventName, Dictionary<string, string> attributes = null)
	{
		List<string> pairs = new List<string>();
		if (attributes != null)
		{
			foreach (KeyValuePair<string, string> pair in attributes)
			{
				pairs.Add(pair.Key + "=" + pair.Value);
			}
		}
		Record("TagEvent " + eventName + (pairs.Count > 0 ? " {" + string.Join(", ", pairs.ToArray()) + "}" : string.Empty));
	}
}

public class LA_Android : LA_Bridge
{
	public LA_Android() : base("Android") { }
}

public class LA_IOS : LA_Bridge
{
	public LA_IOS() : base("iOS") { }
}

public class LA_Editor : LA_Bridge
{
	public LA_Editor() : base("Editor") { }
}
