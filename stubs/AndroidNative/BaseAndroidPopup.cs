// Stand-in for the native plug-in's system dialogs (BaseAndroidPopup with AndroidMessage,
// AndroidDialog and AndroidRateUsPopUp). No window opens here: the dialog is printed, and on the
// next frame it answers with its first button (AndroidMessage: CLOSED, AndroidDialog: YES,
// AndroidRateUsPopUp: RATED), printing which, then closes. A host may set NextAnswerForHost to
// give the next dialog another answer.
using System;
using System.Collections;
using UnityEngine;

public abstract class BaseAndroidPopup : MonoBehaviour
{
	private static AndroidDialogResult? nextAnswerForHost;

	public event Action<AndroidDialogResult> ActionComplete;

	/// <summary>
	/// For a host or a test: the answer of the next dialog that opens (null: its first button).
	/// </summary>
	public static AndroidDialogResult? NextAnswerForHost
	{
		get { return nextAnswerForHost; }
		set { nextAnswerForHost = value; }
	}

	protected static T Open<T>(string text, AndroidDialogResult firstButton) where T : BaseAndroidPopup
	{
		T popup = new GameObject(typeof(T).Name).AddComponent<T>();
		Debug.Log(typeof(T).Name + ": " + text);
		popup.StartCoroutine(popup.Answer(firstButton));
		return popup;
	}

	private IEnumerator Answer(AndroidDialogResult firstButton)
	{
		yield return null;
		AndroidDialogResult result = firstButton;
		string how = "first button";
		if (nextAnswerForHost.HasValue)
		{
			result = nextAnswerForHost.Value;
			nextAnswerForHost = null;
			how = "set by host";
		}
		Debug.Log(GetType().Name + " answered " + result + " (" + how + ")");
		OnAnswer(result);
		if (ActionComplete != null)
		{
			ActionComplete(result);
		}
		Destroy(gameObject);
	}

	protected virtual void OnAnswer(AndroidDialogResult result)
	{
	}
}

public class AndroidMessage : BaseAndroidPopup
{
	public static AndroidMessage Create(string title, string message)
	{
		return Open<AndroidMessage>(title + " | " + message + " [Ok]", AndroidDialogResult.CLOSED);
	}
}

public class AndroidDialog : BaseAndroidPopup
{
	public static AndroidDialog Create(string title, string message, string yes, string no)
	{
		return Open<AndroidDialog>(title + " | " + message + " [" + yes + "] [" + no + "]", AndroidDialogResult.YES);
	}
}

public class AndroidRateUsPopUp : BaseAndroidPopup
{
	private string url;

	public static AndroidRateUsPopUp Create(string title, string message, string url)
	{
		AndroidRateUsPopUp popup = Open<AndroidRateUsPopUp>(title + " | " + message + " [Rate] [Later] [No]", AndroidDialogResult.RATED);
		popup.url = url;
		return popup;
	}

	protected override void OnAnswer(AndroidDialogResult result)
	{
		if (result == AndroidDialogResult.RATED)
		{
			Debug.Log("AndroidRateUsPopUp: opens " + url);
		}
	}
}
