// Stand-in for the engine's rendering components: Renderer, MeshRenderer, MeshFilter,
// ParticleSystem, ParticleSystemRenderer and Animation. Nothing is drawn or animated here; they
// hold their state. As in the engine, Renderer.material and MeshFilter.mesh give the component
// its own copy of the shared asset on first use.
namespace UnityEngine
{
	public abstract class Renderer : Component
	{
		[SerializeField]
		Material m_Material;
		bool m_OwnMaterial;

		public bool enabled { get; set; }

		internal Renderer() { enabled = true; }

		public Material sharedMaterial
		{
			get { return m_Material; }
			set
			{
				m_Material = value;
				m_OwnMaterial = false;
			}
		}

		public Material material
		{
			get
			{
				if (!m_OwnMaterial && m_Material != null)
				{
					Material copy = new Material(m_Material);
					copy.name = m_Material.name + " (Instance)";
					m_Material = copy;
					m_OwnMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_OwnMaterial = true;
			}
		}

		/// <summary>The world box of the object's mesh (from its MeshFilter), else a point.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = (MeshFilter)Components.Find(gameObject, typeof(MeshFilter));
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				Transform t = transform;
				if (mesh == null) return new Bounds(t.position, Vector3.zero);
				Bounds local = mesh.LocalBounds();
				Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
				Vector3 e = local.extents;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					world.Encapsulate(new Bounds(t.TransformPoint(corner), Vector3.zero));
				}
				return world;
			}
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField]
		Mesh m_Mesh;
		bool m_OwnMesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				m_OwnMesh = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (!m_OwnMesh && m_Mesh != null)
				{
					m_Mesh = m_Mesh.Copy();
					m_OwnMesh = true;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				m_OwnMesh = true;
			}
		}
	}

	public sealed class ParticleSystem : Component
	{
		bool m_Playing;

		public bool enableEmission { get; set; }
		public Color startColor { get; set; }
		public float startSize { get; set; }

		public ParticleSystem()
		{
			enableEmission = true;
			startColor = Color.white;
			startSize = 1f;
		}

		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public sealed class Animation : Behaviour
	{
		/// <summary>There are no clips here: nothing plays.</summary>
		public bool Play() { return false; }
		public bool Play(PlayMode mode) { return false; }
		public bool Play(string animation) { return false; }
	}
}
