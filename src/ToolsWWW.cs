using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public static class ToolsWWW
{

	/// <summary>
	/// Hands the download coroutine to Main.CoroutineStart and returns whatever that call returns.
	/// </summary>
	public static IEnumerator LoadImageFromUrl(string url, System.Action<Texture2D> imageCallback)
	{
		return Main.CoroutineStart(AsyncLoadImageFromUrl(url, imageCallback));
	}

	static IEnumerator AsyncLoadImageFromUrl(string url, System.Action<Texture2D> imageCallback)
	{
		WWW www = new WWW(url);

        yield return www;

        yield return www;

        // On success the callback receives the downloaded texture; on error it receives the
        // "AvatarMissing" asset instead. A null callback is skipped.
        if (string.IsNullOrEmpty(www.error))
		{
			if (imageCallback != null) imageCallback(www.texture);
		}
		else
		{
			if (imageCallback != null) imageCallback(Assets.Get<Texture2D>("AvatarMissing"));
		}
    }       
}
