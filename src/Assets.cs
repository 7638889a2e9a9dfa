/*
 * Builds a lookup of assets assigned in the inspector, keyed first by asset type and then by asset
 * name, and also loads or caches textures on demand. Awake stores the component as the static
 * instance and runs Init, which rebuilds the shared static dictionary one type at a time through
 * AddDictionary. Get reads from that dictionary. GetAsync needs the instance to host its
 * coroutine. Avatar textures are cached by URL until PurgeAvatarTextures destroys them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
 
public class Assets : MonoBehaviour {
	
	////////////////////////
	// API
	////////////////////////

	public delegate void TextureReceivedCallback (string id, Texture tex);

	/// <summary>
	/// Set in Awake. GetAsync starts its coroutine on it, so Awake must have run before any async
	/// load.
	/// </summary>
	private static Assets instance;

	// Creates an Assets instance with all assets.
	// Getting assets must then specify the type of asset.

	public Sprite[] setSprites;
	public Texture2D[] setTextures;
  	public TMPro.TextMeshProFont[] setFonts;
	public AudioClip[] setAudioClips;
	public SkeletonDataAsset[] setSkeletonData;

	/// <summary>
	/// Shared by all instances and null until the first Init runs.
	/// </summary>
	private static Dictionary<Type, Dictionary<string, UnityEngine.Object>> dictionary;

	void Init () {
		// A fresh outer dictionary is required because AddDictionary uses Add, which throws if a
		// type key is already present.
		dictionary = new Dictionary<Type, Dictionary<string, UnityEngine.Object>> ();
		AddDictionary<Sprite> (setSprites);
		AddDictionary<Texture2D> (setTextures);
		AddDictionary<TMPro.TextMeshProFont> (setFonts);
		AddDictionary<AudioClip> (setAudioClips);
		AddDictionary<SkeletonDataAsset> (setSkeletonData);
	}

	void Awake () {
		instance = this;
		Init ();
	}

	public void Log() {
		// Rebuilds from the current arrays so the dump shows what they hold now.
		Init ();
		string str = String.Empty;
		foreach(KeyValuePair<Type, Dictionary<string, UnityEngine.Object>> entry in dictionary) {
			str += "::: " + entry.Key.ToString() + " :::\n";
			foreach(KeyValuePair<string, UnityEngine.Object> entry2 in entry.Value) {
				str += entry2.Key + "\n";
			}
			str += "\n";
		}
		Debug.Log (str);
	}

	static void AddDictionary<T> (T[] array) where T : UnityEngine.Object {
		var dict = new Dictionary <string, UnityEngine.Object> ();
		foreach (T t in array) {
			if (t != null) {
				// Find/populate id
				string id = string.Empty;
				if (typeof(T) == typeof(Sprite)) {
					id = ((Sprite) (object) t).name;
				} else if (typeof(T) == typeof(Texture2D)) {
					id = ((Texture2D) (object) t).name;
				} else if (typeof(T) == typeof(TMPro.TextMeshProFont)) {
					id = ((TMPro.TextMeshProFont) (object) t).name;
				} else if (typeof(T) == typeof(AudioClip)) {
					id = ((AudioClip) (object) t).name;
				} else if (typeof(T) == typeof(SkeletonDataAsset)) {
					id = ((SkeletonDataAsset) (object) t).name;
				} else {
					Debug.Log ("Error: Need to implement name extraction for type <" + typeof(T).Name + ">");
				}
				// When two assets share a name, the first one in the array is kept and later ones
				// are dropped without a warning.
				if (!dict.ContainsKey (id)) {
					dict.Add (id, t);
				}
			}
		}
		dictionary.Add (typeof(T), dict);
	}

	public static T Get<T> (string id) where T : UnityEngine.Object {
		Type type = typeof(T);
		// Before any Init the dictionary is null, and the method returns null without logging
		// anything.
		if (dictionary != null) {
			if (dictionary.ContainsKey (type)) {
				if (dictionary[type].ContainsKey(id)) {
					return dictionary[type][id] as T;
				} else {
					Debug.LogWarning ("Assets: Can not find " + type.Name + " of \"" + id + "\"");
				}
			} else {
				// Collects the registered type names so the warning lists which libraries do
				// exist.
				string[] types = new string[dictionary.Count];
				for (int i = 0; i < dictionary.Count; i++) {
					types [i] = dictionary.ElementAt (i).Key.Name;
				}
				Debug.LogWarning ("Assets: There is no library of <" + type.Name + "> in Assets, only: " + string.Join (", ", types));
			}
		}
		return null;
	}

	public static void GetAsync<T> (string id, TextureReceivedCallback completedCallback) where T : UnityEngine.Object {
		instance.StartCoroutine(GetAsyncRoutine<T>(id, completedCallback));
	}

	public static IEnumerator GetAsyncRoutine<T> (string id, TextureReceivedCallback completedCallback) where T : UnityEngine.Object {
		// The id is a path inside a Resources folder, not a key of the inspector dictionary.
		ResourceRequest rr = Resources.LoadAsync<T> (id);
		while (!rr.isDone) {
			// Yields once per frame until the request finishes.
			yield return 0;
		}
		if (completedCallback != null) {
			// The asset is cast to Texture, so an asset of any other kind reaches the callback as
			// null.
			completedCallback (id, rr.asset as Texture);
		}
	}

	////////////////////////
	// Avatar textures
	////////////////////////

	static Dictionary<string, Texture2D> avatarTextures = new Dictionary<string, Texture2D> ();

	public static void GetAvatarTexture (string url, Action<Texture2D> textureLoadedCallback) {
		// The signed-in user's own avatar is served by RiskUser rather than by this cache.
		if (RiskUser.avatarUrl == url) {
			// In this case we have a user avatar that is already loaded
			RiskUser.GetProfileAvatar (textureLoadedCallback);
			return;
		}
		// No url
		if (string.IsNullOrEmpty (url)) {
			if (textureLoadedCallback != null) {
				textureLoadedCallback (Get<Texture2D> ("AvatarMissing"));
			}
			return;
		}
		// Remote url
		if (avatarTextures.ContainsKey (url)) {
			// Call immediately
			if (textureLoadedCallback != null) {
				textureLoadedCallback (avatarTextures [url]);
			}
		} else {
			ToolsWWW.LoadImageFromUrl (url, delegate (Texture2D tex) {
				// Texture2D could have failed, check (will be 8x8 pix)
				if (tex == null || tex.width < 10 && tex.height < 10) {
					tex = Get<Texture2D> ("AvatarMissing");
				}
				// Two requests for the same URL can both miss the cache; whichever finishes first
				// is stored, and the later one is still returned to its own caller.
				if (!avatarTextures.ContainsKey (url)) {
					avatarTextures.Add (url, tex);
				}
				if (textureLoadedCallback != null) {
					textureLoadedCallback (tex);
				}
			}
			);
		}
	}

	public static void PurgeAvatarTextures () {
		Texture2D missing = Get<Texture2D> ("AvatarMissing");
		foreach (KeyValuePair<string, Texture2D> pair in avatarTextures) {
			// The fallback texture belongs to the asset library, so destroying it would break
			// later Get calls.
			if (pair.Value != missing) {
				Destroy (pair.Value);
			}
		}
		avatarTextures.Clear ();
		// Runs after Clear so the destroyed textures are no longer referenced from the cache.
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
	}
}
