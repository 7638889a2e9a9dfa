// Stand-in internals (no engine type): which fields the engine serializes, and the copy of a
// component's serialized fields that Instantiate makes (references into the copied tree are
// pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const int MaxDepth = 7;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The serialized instance fields of the type and its bases: public or
		/// [SerializeField] (and the backing fields of public auto-properties, where the stand-ins
		/// keep their serialized state), not [NonSerialized], not readonly, of a serializable type.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			if (s_Fields.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(flags))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !IsPublicAutoProperty(f)) continue;
					if (IsSerializable(f.FieldType, 0)) list.Add(f);
				}
			}
			fields = list.ToArray();
			s_Fields[type] = fields;
			return fields;
		}

		static bool IsPublicAutoProperty(FieldInfo f)
		{
			if (!f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField")) return false;
			string name = f.Name.Substring(1, f.Name.Length - 17);
			PropertyInfo p = f.DeclaringType.GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
			return p != null && p.GetGetMethod() != null;
		}

		static bool IsSerializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t) || t == typeof(AnimationCurve)) return true;
			if (depth > 0 && (t.IsArray || IsList(t))) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
			if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType || t.IsPointer) return false;
			string ns = t.Namespace ?? string.Empty;
			if (ns == "System" || ns.StartsWith("System.")) return false;
			if (t.IsValueType && (ns == "UnityEngine" || ns.StartsWith("UnityEngine."))) return true;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		/// <summary>Copies the serialized fields of one component onto another of the same type.</summary>
		internal static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType())) f.SetValue(target, Copy(f.GetValue(source), map, 0));
		}

		static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is AnimationCurve) return value;
			if (depth > MaxDepth) return null;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (IsList(t))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) list.Add(Copy(item, map, depth + 1));
				return list;
			}
			// A struct arrives boxed (already a copy); a serializable class gets a new instance.
			object result = t.IsValueType ? value : New(t);
			foreach (FieldInfo f in Fields(t)) f.SetValue(result, Copy(f.GetValue(value), map, depth + 1));
			return result;
		}

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
