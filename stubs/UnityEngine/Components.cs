// Stand-in internals (no engine type): adding and finding components, [RequireComponent], and
// the concrete type a placeholder gets for an abstract component type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Components
	{
		// Abstract engine types that a placeholder lookup can still satisfy.
		static readonly Dictionary<string, string> s_Concrete = new Dictionary<string, string>
		{
			{ "UnityEngine.Collider", "UnityEngine.SphereCollider" },
			{ "UnityEngine.Renderer", "UnityEngine.MeshRenderer" },
			{ "UnityEngine.UI.Graphic", "UnityEngine.UI.Image" },
			{ "UnityEngine.UI.MaskableGraphic", "UnityEngine.UI.Image" },
		};
		static readonly Dictionary<Type, Type> s_ConcreteCache = new Dictionary<Type, Type>();

		/// <summary>Makes the component and puts it on the object; no messages, no placeholders.</summary>
		internal static Component Create(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.m_Messages = Messages.For(type);
				if (!go.m_IsAsset) Engine.AddBehaviour(mb);
			}
			return c;
		}

		/// <summary>AddComponent: required components first, placeholder fields on a scene object,
		/// then Awake and OnEnable when the object is active.</summary>
		internal static Component Add(GameObject go, Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
			if (type.IsAbstract || type.IsInterface || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
			{
				Debug.LogError("AddComponent asking for invalid type " + type.Name);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type required = ConcreteFor(rc.m_Type0);
				if (required != null && Find(go, rc.m_Type0) == null) Add(go, required);
			}
			Component c = Create(go, type);
			if (go.IsScene) Placeholders.FillFields(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && go.activeInHierarchy) Engine.Wake(mb);
			return c;
		}

		/// <summary>GetComponent on a scene object that has none: the type (or a concrete one for
		/// an abstract engine type) is added. A placeholder stands for scene content, which woke
		/// when the scene loaded: under an inactive parent it still gets its Awake now (OnEnable
		/// waits for activation as usual).</summary>
		internal static Component AddPlaceholder(GameObject go, Type type)
		{
			Type concrete = ConcreteFor(type);
			if (concrete == null) return null;
			Component c = Add(go, concrete);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_IsAsset && !go.activeInHierarchy) Engine.Wake(mb);
			return c;
		}

		internal static Component Find(GameObject go, Type type)
		{
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		/// <summary>Depth first, the object itself first; inactive objects are skipped unless asked.</summary>
		internal static void Collect(GameObject go, Type type, bool includeInactive, bool firstOnly, List<Component> found)
		{
			if (!includeInactive && !(go.m_IsAsset ? go.ActiveChain : go.activeInHierarchy)) return;
			foreach (Component c in go.m_Components)
			{
				if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
				found.Add(c);
				if (firstOnly) return;
			}
			foreach (Transform child in go.m_Transform.m_Children)
			{
				Collect(child.m_GameObject, type, includeInactive, firstOnly, found);
				if (firstOnly && found.Count > 0) return;
			}
		}

		/// <summary>What the host says the scene's components of a type are (EngineHost.ScenePlaceholder).</summary>
		internal static readonly Dictionary<Type, Type> s_SceneTypes = new Dictionary<Type, Type>();

		/// <summary>The type itself when it can be added; for an abstract type, the engine's usual
		/// concrete one, else its only concrete subclass; null when there is none.</summary>
		internal static Type ConcreteFor(Type type)
		{
			if (type == null || type.IsInterface || type.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(type)) return null;
			if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
			Type concrete;
			if (s_SceneTypes.TryGetValue(type, out concrete)) return concrete;
			if (!type.IsAbstract) return type;
			if (s_ConcreteCache.TryGetValue(type, out concrete)) return concrete;
			string name;
			if (s_Concrete.TryGetValue(type.FullName, out name)) concrete = type.Assembly.GetType(name);
			if (concrete == null)
			{
				foreach (Type t in type.Assembly.GetTypes())
				{
					if (t.IsAbstract || t.ContainsGenericParameters || !type.IsAssignableFrom(t)) continue;
					if (concrete != null)
					{
						concrete = null;
						break;
					}
					concrete = t;
				}
			}
			s_ConcreteCache[type] = concrete;
			return concrete;
		}
	}
}
