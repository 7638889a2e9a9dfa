// Stand-in for UnityEngine.Resources, AsyncOperation and ResourceRequest. The Resources folder
// is the setting GAME_RESOURCES (environment variable), else Resources/ beside the program, else
// the nearest Resources/ folder above the working directory. A TextAsset is the file
// <path>.<any extension> there; a GameObject prefab with a data file <path>.json is built from
// it (see PrefabLoader); other art, and a prefab with no data file, is a blank placeholder named
// after the path. Loads are cached per path and type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		readonly int m_DoneFrame;

		internal AsyncOperation(int doneFrame) { m_DoneFrame = doneFrame; }

		public bool isDone { get { return Engine.s_FrameCount >= m_DoneFrame; } }
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		readonly Object m_Asset;

		internal ResourceRequest(Object asset, int doneFrame) : base(doneFrame) { m_Asset = asset; }

		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static string s_Root;

		internal static string Root
		{
			get
			{
				if (s_Root != null) return s_Root;
				string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(AppContext.BaseDirectory, "Resources");
					for (string up = Directory.GetCurrentDirectory(); !Directory.Exists(dir) && up != null; up = Path.GetDirectoryName(up))
					{
						dir = Path.Combine(up, "Resources");
					}
				}
				s_Root = dir;
				return s_Root;
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			Object asset;
			if (s_Cache.TryGetValue(key, out asset) && asset != null) return asset;
			asset = LoadNew(path, systemTypeInstance);
			if (asset != null) s_Cache[key] = asset;
			return asset;
		}

		static Object LoadNew(string path, Type type)
		{
			string name = Path.GetFileName(path);
			string file = FindFile(path);
			bool isData = file != null && Path.GetExtension(file) == ".json";
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && isData))
			{
				GameObject prefab = isData ? PrefabLoader.Load(File.ReadAllText(file), name) : BlankPrefab(name);
				if (type == typeof(GameObject) || type == typeof(Object)) return prefab;
				return prefab != null ? prefab.GetComponent(type) : null;
			}
			if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
			{
				if (file == null) return null;
				TextAsset text = new TextAsset(File.ReadAllBytes(file));
				text.name = name;
				text.m_IsAsset = true;
				return text;
			}
			return Assets.Blank(type == typeof(Object) ? typeof(Texture2D) : type, name);
		}

		static GameObject BlankPrefab(string name)
		{
			GameObject prefab = new GameObject(name, true);
			prefab.m_IsScene = true;
			return prefab;
		}

		// The file Resources/<path>.<extension>, or null.
		static string FindFile(string path)
		{
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(full);
			foreach (string file in Directory.GetFiles(dir, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) == name && !file.EndsWith(".meta")) return file;
			}
			return null;
		}

		/// <summary>Loads now; the request is done on the next frame.</summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest(Load(path, typeof(T)), Engine.s_FrameCount + 1);
		}

		/// <summary>The next Load of the asset's path makes it afresh.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> pair in s_Cache)
			{
				if (ReferenceEquals(pair.Value, assetToUnload)) keys.Add(pair.Key);
			}
			foreach (string key in keys) s_Cache.Remove(key);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(Engine.s_FrameCount + 1); }
	}
}
