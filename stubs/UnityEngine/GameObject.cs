// Stand-in for UnityEngine.GameObject: an object of the scene with a transform (always a
// RectTransform here) and components. Lookups on a scene object (see EngineHost.MarkScene) that
// find nothing make blank placeholders, so the game runs without its scene files.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal readonly RectTransform m_Transform;
		bool m_ActiveSelf = true;
		// Marked as a scene object (EngineHost.MarkScene, a placeholder, a copy of one, one taken
		// out of the tree); the objects below it are scene objects too.
		internal bool m_IsScene;
		// Its children are all that the scene has under it (EngineHost.MarkChildrenComplete): a
		// lookup of a child it lacks finds nothing, as in the engine.
		internal bool m_ChildrenComplete;
		// How many field placeholders away from a real scene object this one is.
		internal int m_PlaceholderDepth;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset) Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public int layer { get; set; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && ActiveChain; } }

		// Active by its own flag and its parents' flags (also for prefab assets).
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Engine.ActiveChanged(this, was);
		}

		internal void SetActiveQuiet(bool value) { m_ActiveSelf = value; }

		/// <summary>True when lookups on this object make placeholders: it or an object above it
		/// is marked as a scene object.</summary>
		internal bool IsScene
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (t.m_GameObject.m_IsScene) return true;
				}
				return false;
			}
		}

		public T AddComponent<T>() where T : Component { return (T)Components.Add(this, typeof(T)); }

		public Component GetComponent(Type type)
		{
			Component c = Components.Find(this, type);
			if (c == null && IsScene) c = Components.AddPlaceholder(this, type);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Components.Collect(this, typeof(T), includeInactive, true, found);
			if (found.Count > 0) return (T)(object)found[0];
			if (IsScene) return (T)(object)Components.AddPlaceholder(this, typeof(T));
			return default(T);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				GameObject go = t.m_GameObject;
				if (!go.activeInHierarchy && !go.m_IsAsset) continue;
				Component c = Components.Find(go, typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Components.Collect(this, typeof(T), includeInactive, false, found);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)(object)found[i];
			return result;
		}

		/// <summary>An active object of the scene by name, or by path when the name holds '/'.</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.m_Transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.m_Parent;
					match = t != null && t.m_GameObject.name == parts[i];
				}
				if (match && (!fromRoot || t.m_Parent == null)) return go;
			}
			return null;
		}

		/// <summary>An object with a unit quad mesh and a renderer (every type gets the quad here).</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = Assets.Quad();
			mesh.name = type.ToString();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
