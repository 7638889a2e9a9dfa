// Stand-in for UnityEngine.Transform: position, rotation and scale of an object in a tree of
// parents and children (sibling order kept). Every GameObject here has a RectTransform, so the
// local position is kept as the RectTransform's anchored position (plus z), as in the engine.
// Find and GetChild on a scene object make the missing children as blank placeholders.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal Vector2 m_AnchoredPosition;
		internal float m_LocalZ;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;
		// Set when the local rotation was given as Euler angles: they read back as given.
		bool m_HasEulerHint;
		Vector3 m_EulerHint;

		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

		internal Transform() { }

		internal void CopyFrom(Transform other)
		{
			m_AnchoredPosition = other.m_AnchoredPosition;
			m_LocalZ = other.m_LocalZ;
			m_LocalRotation = other.m_LocalRotation;
			m_LocalScale = other.m_LocalScale;
			m_HasEulerHint = other.m_HasEulerHint;
			m_EulerHint = other.m_EulerHint;
			m_AnchorMin = other.m_AnchorMin;
			m_AnchorMax = other.m_AnchorMax;
			m_Pivot = other.m_Pivot;
			m_SizeDelta = other.m_SizeDelta;
		}

		// Tree

		public Transform parent
		{
			get { return m_Parent; }
			// Unity logs a warning when a RectTransform's parent is set through this property.
			// This stub gives no warning, and every object here has a RectTransform. It reparents
			// silently and keeps the world position.
			set { SetParent(value, true); }
		}

		public int childCount { get { return m_Children.Count; } }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent) return;
			for (Transform t = parent; t != null; t = t.m_Parent)
			{
				if (t == this)
				{
					Debug.LogError("SetParent: a transform cannot become a child of itself or of its children (" + name + ")");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = m_GameObject.activeInHierarchy;
			// A scene object taken out of the tree stays one (the code hides objects so).
			if (parent == null && m_GameObject.IsScene) m_GameObject.m_IsScene = true;
			if (m_Parent != null) Engine.RemoveRef(m_Parent.m_Children, this);
			m_Parent = parent;
			if (parent != null) parent.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ActiveChanged(m_GameObject, was);
		}

		static float Div(float a, float b) { return Mathf.Abs(b) < 1e-12f ? a : a / b; }

		public Transform GetChild(int index)
		{
			if (index >= m_Children.Count && index >= 0 && m_GameObject.IsScene)
			{
				while (m_Children.Count <= index) Placeholders.Child(this, name + " child " + m_Children.Count);
			}
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		/// <summary>The child at the path (names separated by '/'); on a scene object the missing
		/// part of the path is made as blank placeholder children.</summary>
		public Transform Find(string name)
		{
			if (name == null) return null;
			string[] parts = name.Split('/');
			Transform current = this;
			for (int i = 0; i < parts.Length; i++)
			{
				Transform next = current.FindChild(parts[i]);
				if (next == null)
				{
					if (!m_GameObject.IsScene || current.m_GameObject.m_ChildrenComplete) return null;
					for (; i < parts.Length; i++) current = Placeholders.Child(current, parts[i]);
					return current;
				}
				current = next;
			}
			return current;
		}

		internal Transform FindChild(string childName)
		{
			foreach (Transform child in m_Children)
			{
				if (child.m_GameObject.name == childName) return child;
			}
			return null;
		}

		/// <summary>The child at the path, or null; never makes placeholders.</summary>
		internal Transform FindExisting(string path)
		{
			if (path.Length == 0) return this;
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.FindChild(part);
				if (current == null) return null;
			}
			return current;
		}

		public int GetSiblingIndex()
		{
			if (m_Parent != null) return m_Parent.m_Children.FindIndex(x => ReferenceEquals(x, this));
			int index = 0;
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go == m_GameObject) return index;
				if (go.m_Transform.m_Parent == null) index++;
			}
			return 0;
		}

		public void SetSiblingIndex(int index)
		{
			// On a root object this stub does nothing. Unity instead moves a root object to the
			// given place among the scene's root objects.
			if (m_Parent == null) return;
			List<Transform> list = m_Parent.m_Children;
			Engine.RemoveRef(list, this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator() { return new ChildEnumerator(this); }

		sealed class ChildEnumerator : IEnumerator
		{
			readonly Transform m_Outer;
			int m_Index = -1;

			internal ChildEnumerator(Transform outer) { m_Outer = outer; }

			public object Current { get { return m_Outer.m_Children[m_Index]; } }
			public bool MoveNext() { return ++m_Index < m_Outer.m_Children.Count; }
			public void Reset() { m_Index = -1; }
		}

		// Local space

		// Where the anchors put the pivot in the parent's space; zero for the default anchors.
		internal Vector2 AnchorReference
		{
			get
			{
				if (m_Parent == null) return Vector2.zero;
				Rect pr = m_Parent.LocalRect;
				Vector2 a = new Vector2(m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x, m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
				return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
			}
		}

		internal Rect LocalRect
		{
			get
			{
				Vector2 size = m_SizeDelta;
				if (m_Parent != null)
				{
					Vector2 ps = m_Parent.LocalRect.size;
					size = new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector3 localPosition
		{
			get
			{
				Vector2 r = AnchorReference;
				return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalZ);
			}
			set
			{
				Vector2 r = AnchorReference;
				m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
				m_LocalZ = value.z;
			}
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set
			{
				m_LocalRotation = value;
				m_HasEulerHint = false;
			}
		}

		public Vector3 localEulerAngles
		{
			get { return m_HasEulerHint ? m_EulerHint : m_LocalRotation.eulerAngles; }
			set
			{
				m_LocalRotation = Quaternion.Euler(value);
				m_EulerHint = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
				m_HasEulerHint = true;
			}
		}

		static float Wrap(float angle)
		{
			angle %= 360f;
			return angle < 0f ? angle + 360f : angle;
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		// World space

		public Vector3 position
		{
			get { return TransformPoint(Vector3.zero); }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_Parent != null ? Quaternion.Mul(m_Parent.rotation, m_LocalRotation) : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Mul(Quaternion.Inverse(m_Parent.rotation), value) : value; }
		}

		public Vector3 eulerAngles
		{
			get { return m_Parent == null ? localEulerAngles : rotation.eulerAngles; }
			set
			{
				if (m_Parent == null) localEulerAngles = value;
				else rotation = Quaternion.Euler(value);
			}
		}

		/// <summary>
		/// This property is internal in this stub. Unity's Transform makes lossyScale public.
		/// </summary>
		internal Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_LocalScale;
				// This stub multiplies scales axis by axis and ignores rotation. A child turned
				// 90° about z under a parent scaled (2, 1, 1) gets an x scale of 2 here. Unity
				// reads lossyScale from the world matrix and gives about 1.
				if (m_Parent != null) s.Scale(m_Parent.lossyScale);
				return s;
			}
		}

		/// <summary>
		/// In this stub up can only be read, unlike Unity, where setting up rotates the object.
		/// </summary>
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = position;
			p.Scale(m_LocalScale);
			p = m_LocalRotation * p + localPosition;
			return m_Parent != null ? m_Parent.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_Parent != null ? m_Parent.InverseTransformPoint(position) : position;
			p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
			return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 forward = worldPosition - position;
			if (forward.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(forward, worldUp);
		}

		/// <summary>Rotates by Euler angles about the object's own axes.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = Quaternion.Mul(m_LocalRotation, Quaternion.Euler(xAngle, yAngle, zAngle));
		}

		/// <summary>Rotates about an axis given in the object's own space.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = Quaternion.Mul(m_LocalRotation, Quaternion.AngleAxis(angle, axis));
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position += translation;
			else position += rotation * translation;
		}
	}
}
