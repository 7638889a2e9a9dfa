// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares
// equal to null (==, !=, Equals and the bool conversion), as in the engine; Destroy takes effect
// at the end of the frame, DestroyImmediate at once; Instantiate copies a GameObject tree.
namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;

		string m_Name = string.Empty;
		int m_InstanceID = ++s_NextInstanceID;
		internal bool m_Destroyed;
		// Loaded from Resources (a prefab or a blank asset): not part of the scene.
		internal bool m_IsAsset;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? string.Empty; }

		internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroys the object at the end of the current frame (OnDisable, OnDestroy).</summary>
		public static void Destroy(Object obj) { Engine.Destroy(obj, false); }

		public static void DestroyImmediate(Object obj) { Engine.Destroy(obj, true); }

		// There are no scene loads here, so every object already survives them.
		public static void DontDestroyOnLoad(Object target) { }

		/// <summary>The first live component of type T on an active object of the scene.</summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					T t = c as T;
					if (t != null && !c.m_Destroyed) return t;
				}
			}
			return null;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, true, position, rotation);
		}

		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = ++s_NextInstanceID;
			copy.m_IsAsset = false;
			copy.m_Name = m_Name + "(Clone)";
			return copy;
		}
	}
}
