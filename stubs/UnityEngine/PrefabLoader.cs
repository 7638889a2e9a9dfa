// Stand-in internals (no engine type): builds a prefab asset from a JSON object tree, the data
// file that stands for a prefab with game data. A node is
//   {"name": "...", "active": true, "position": [x, y, z],
//    "components": [{"type": "Country", "fields": {"<field>": <value>, ...}}],
//    "children": [<node>, ...]}
// ("active", "position", "components", "children" optional). A field value maps by the field's
// type: numbers, strings, bools; enums by name or number; arrays and List<T> from arrays;
// Vector2/3/4 from [x, y(, z, w)]; Color from [r, g, b(, a)]; Rect from [x, y, w, h]; an object
// of a [Serializable] type from a JSON object; {"ref": "<path from the root, '' = the root>"}
// for the GameObject, Transform or component of the field's type there; a string for an asset
// (art) field names the blank placeholder asset of that name. An explicit null leaves a reference
// field empty (no placeholder, also in copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		internal static GameObject Load(string json, string name)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = Node(doc.RootElement, null, fields, name);
				foreach (KeyValuePair<Component, JsonElement> pair in fields) SetFields(pair.Key, pair.Value, root);
				foreach (KeyValuePair<Component, JsonElement> pair in fields) Placeholders.FillFields(pair.Key);
				return root;
			}
		}

		static GameObject Node(JsonElement node, Transform parent, List<KeyValuePair<Component, JsonElement>> fields, string defaultName)
		{
			JsonElement e;
			GameObject go = new GameObject(node.TryGetProperty("name", out e) ? e.GetString() : defaultName, true);
			go.m_IsScene = true;
			if (parent != null)
			{
				go.m_Transform.m_Parent = parent;
				parent.m_Children.Add(go.m_Transform);
			}
			if (node.TryGetProperty("active", out e)) go.SetActiveQuiet(e.GetBoolean());
			if (node.TryGetProperty("position", out e)) go.m_Transform.localPosition = (Vector3)Convert(e, typeof(Vector3), null);
			if (node.TryGetProperty("components", out e))
			{
				List<Component> listed = new List<Component>();
				foreach (JsonElement c in e.EnumerateArray())
				{
					string typeName = c.GetProperty("type").GetString();
					Type type = FindType(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError("Prefab " + go.name + ": no component type " + typeName);
						continue;
					}
					// A component that a [RequireComponent] already added is the one listed.
					Component component = Components.Find(go, type);
					if (component == null || component.GetType() != type || listed.Contains(component)) component = Components.Add(go, type);
					listed.Add(component);
					JsonElement f;
					if (c.TryGetProperty("fields", out f)) fields.Add(new KeyValuePair<Component, JsonElement>(component, f));
				}
			}
			if (node.TryGetProperty("children", out e))
			{
				foreach (JsonElement child in e.EnumerateArray()) Node(child, go.m_Transform, fields, "GameObject");
			}
			return go;
		}

		static Type FindType(string name)
		{
			Type type;
			if (s_Types.TryGetValue(name, out type)) return type;
			type = typeof(Object).Assembly.GetType(name);
			if (type == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = a.GetType(name);
					if (type != null) break;
				}
			}
			s_Types[name] = type;
			return type;
		}

		static FieldInfo FindField(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags);
				if (f != null) return f;
			}
			return null;
		}

		static void SetFields(object target, JsonElement fields, GameObject root)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f == null)
				{
					Debug.LogError("Prefab: " + target.GetType().Name + " has no field " + p.Name);
					continue;
				}
				try
				{
					f.SetValue(target, Convert(p.Value, f.FieldType, root));
					Component component = target as Component;
					if (component != null && p.Value.ValueKind == JsonValueKind.Null) Placeholders.KeepNull(component, f.Name);
				}
				catch (Exception e)
				{
					Debug.LogError("Prefab: field " + target.GetType().Name + "." + p.Name + ": " + e.Message);
				}
			}
		}

		static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(float)) return (float)v.GetDouble();
			if (t == typeof(double)) return v.GetDouble();
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDecimal(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Rect))
			{
				float[] n = new float[4];
				int count = 0;
				foreach (JsonElement x in v.EnumerateArray()) n[count++] = (float)x.GetDouble();
				if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
				if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
				if (t == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
				if (t == typeof(Color)) return new Color(n[0], n[1], n[2], count > 3 ? n[3] : 1f);
				Vector4 v4 = new Vector4();
				v4.x = n[0];
				v4.y = n[1];
				v4.z = n[2];
				v4.w = n[3];
				return v4;
			}
			if (t.IsArray)
			{
				Array array = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) array.SetValue(Convert(x, t.GetElementType(), root), i++);
				return array;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String) return Assets.Blank(t, v.GetString());
			if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetProperty("ref").GetString(), t, root);
			object value = Serialization.New(t);
			SetFields(value, v, root);
			return value;
		}

		static object Reference(string path, Type t, GameObject root)
		{
			Transform target = root.m_Transform.FindExisting(path);
			if (target == null) throw new ArgumentException("no object at '" + path + "'");
			if (t == typeof(GameObject)) return target.m_GameObject;
			if (t.IsAssignableFrom(target.GetType())) return target;
			Component c = Components.Find(target.m_GameObject, t);
			if (c == null) throw new ArgumentException("no " + t.Name + " at '" + path + "'");
			return c;
		}
	}
}
