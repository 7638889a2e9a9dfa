// Stand-in for the engine's physics queries: Collider, SphereCollider, RaycastHit, Physics and
// LayerMask. There is no geometry here: a ray hits only the object of the host's tap
// (EngineHost.Tap), through a collider on it (one is added if it has none).
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		internal Collider() { }
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; }

		public SphereCollider() { radius = 0.5f; }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Collider collider { get { return m_Collider; } }
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			GameObject target = Input.TapTarget;
			if (target == null || !target.activeInHierarchy) return new RaycastHit[0];
			Collider collider = (Collider)Components.Find(target, typeof(Collider));
			if (collider == null) collider = target.AddComponent<SphereCollider>();
			RaycastHit hit = new RaycastHit();
			hit.m_Collider = collider;
			return new RaycastHit[] { hit };
		}
	}

	public static class LayerMask
	{
		static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
		};

		/// <summary>The built-in layers keep their numbers; the project's own layer names get the
		/// user layers from 8 on, in the order they are first asked for.</summary>
		public static int NameToLayer(string layerName)
		{
			int layer;
			if (s_Layers.TryGetValue(layerName, out layer)) return layer;
			layer = 8 + s_Layers.Count - 5;
			if (layer > 31) return -1;
			s_Layers[layerName] = layer;
			return layer;
		}
	}
}
