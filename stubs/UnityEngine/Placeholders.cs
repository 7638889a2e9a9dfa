// Stand-in internals (no engine type): the blank placeholders that stand for the scene files.
// Lookups under a scene object that find nothing make blank children; the null serialized
// reference fields of a component put on a scene object start as placeholders (a blank asset for
// art, a detached blank scene object for GameObject and component fields), and its null
// serialized arrays and lists start empty, as the engine's serializer makes them. [HideInInspector]
// fields are set at run time by the game and stay as they are; so do the references that the
// engine's own components leave empty when the editor makes them (a toggle's group, a canvas's
// camera).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Placeholders
	{
		// Field placeholders of field placeholders are made this many levels deep, no deeper.
		const int MaxDepth = 2;
		static readonly ConditionalWeakTable<Component, HashSet<string>> s_KeepNull = new ConditionalWeakTable<Component, HashSet<string>>();

		/// <summary>A blank child of a scene object (active, named as asked).</summary>
		internal static Transform Child(Transform parent, string name)
		{
			GameObject owner = parent.m_GameObject;
			GameObject go = new GameObject(name, owner.m_IsAsset);
			go.m_IsScene = true;
			go.m_PlaceholderDepth = owner.m_PlaceholderDepth;
			go.m_Transform.SetParent(parent, false);
			return go.m_Transform;
		}

		/// <summary>Marks a reference field that the data leaves empty on purpose.</summary>
		internal static void KeepNull(Component c, string field) { s_KeepNull.GetOrCreateValue(c).Add(field); }

		internal static void CopyKeepNull(Component source, Component target)
		{
			HashSet<string> keep;
			if (s_KeepNull.TryGetValue(source, out keep)) s_KeepNull.GetOrCreateValue(target).UnionWith(keep);
		}

		internal static void FillFields(Component c)
		{
			GameObject owner = c.m_GameObject;
			HashSet<string> keep;
			s_KeepNull.TryGetValue(c, out keep);
			foreach (FieldInfo f in Serialization.Fields(c.GetType()))
			{
				Type type = f.FieldType;
				// The engine's serializer never leaves an array or list null: with nothing in the
				// scene it is empty.
				if ((type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) && f.GetValue(c) == null)
				{
					f.SetValue(c, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
					continue;
				}
				if (!typeof(Object).IsAssignableFrom(type) || f.IsDefined(typeof(HideInInspector), false)) continue;
				if ((keep != null && keep.Contains(f.Name)) || f.GetValue(c) != null) continue;
				bool sceneType = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
				if (sceneType && (owner.m_IsAsset || owner.m_PlaceholderDepth >= MaxDepth || IsOptionalEngineReference(f))) continue;
				Object value = sceneType ? SceneObject(type, f.Name, owner) : Assets.Blank(type, f.Name);
				if (value != null) f.SetValue(c, value);
			}
		}

		static bool IsOptionalEngineReference(FieldInfo f)
		{
			string ns = f.DeclaringType.Namespace ?? string.Empty;
			if (ns != "UnityEngine" && !ns.StartsWith("UnityEngine.")) return false;
			return f.FieldType == typeof(Camera) || f.FieldType.FullName == "UnityEngine.UI.ToggleGroup";
		}

		static Object SceneObject(Type type, string name, GameObject owner)
		{
			Type concrete = null;
			if (type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type))
			{
				concrete = Components.ConcreteFor(type);
				if (concrete == null) return null;
			}
			GameObject go = new GameObject(name);
			go.m_IsScene = true;
			go.m_PlaceholderDepth = owner.m_PlaceholderDepth + 1;
			if (type == typeof(GameObject)) return go;
			if (concrete == null) return go.m_Transform;
			return Components.Add(go, concrete);
		}
	}
}
