// Stand-in internals (no engine type): Instantiate. A GameObject tree is copied with its
// components and their serialized field values; references into the copied tree point at the
// copies. The copy of a scene object (or of a prefab) is a scene object, its null reference
// fields get placeholders; it wakes (Awake, OnEnable) once built, when it is active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null) return original.CloneAsset();
			GameObject source = go ?? component.m_GameObject;

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			copy.m_IsScene = source.IsScene || source.m_IsAsset;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from == null || from is Transform) continue;
				Component to = (Component)pair.Value;
				Serialization.CopyFields(from, to, map);
				Placeholders.CopyKeepNull(from, to);
			}
			foreach (Object o in map.Values)
			{
				Component c = o as Component;
				if (c != null && !(c is Transform) && c.m_GameObject.IsScene) Placeholders.FillFields(c);
			}

			copy.name = source.name + "(Clone)";
			if (hasPose)
			{
				copy.m_Transform.position = position;
				copy.m_Transform.rotation = rotation;
			}
			copy.SetActive(source.activeSelf);
			return go != null ? (Object)copy : map[component];
		}

		// Builds the copy with its root inactive, so that nothing wakes before it is complete.
		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.m_IsScene = source.m_IsScene || source.m_IsAsset;
			copy.m_PlaceholderDepth = source.m_PlaceholderDepth;
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			copy.SetActiveQuiet(parent == null ? false : source.activeSelf);
			copy.m_Transform.CopyFrom(source.m_Transform);
			if (parent != null)
			{
				copy.m_Transform.m_Parent = parent;
				parent.m_Children.Add(copy.m_Transform);
			}
			map[source] = copy;
			map[source.m_Transform] = copy.m_Transform;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				map[c] = Components.Create(copy, c.GetType());
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				CopyTree(child.m_GameObject, copy.m_Transform, map);
			}
			return copy;
		}
	}
}
