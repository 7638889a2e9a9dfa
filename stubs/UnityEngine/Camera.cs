// Stand-in for UnityEngine.Camera: nothing is rendered here. The projections use plain
// orthographic maths on the camera's transform (orthographicSize is half the view height in
// world units; the view has the screen's aspect). Camera.main is the first enabled camera on an
// active object, else a placeholder camera made for the purpose.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static Camera s_Placeholder;

		public Camera()
		{
			orthographicSize = 5f;
			nearClipPlane = 0.3f;
			farClipPlane = 1000f;
			backgroundColor = Color.black;
			clearFlags = CameraClearFlags.Skybox;
			cullingMask = -1;
		}

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
				{
					if (!go.activeInHierarchy) continue;
					Camera camera = (Camera)Components.Find(go, typeof(Camera));
					if (camera != null && camera.enabled) return camera;
				}
				if (s_Placeholder == null)
				{
					GameObject go = new GameObject("Main Camera");
					go.m_IsScene = true;
					s_Placeholder = go.AddComponent<Camera>();
				}
				return s_Placeholder;
			}
		}

		/// <summary>The camera rendering now: none, as nothing renders here.</summary>
		public static Camera current { get { return null; } }

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; }
		public float nearClipPlane { get; set; }
		public float farClipPlane { get; set; }
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public int cullingMask { get; set; }
		RenderTexture m_TargetTexture;

		public RenderTexture targetTexture
		{
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

		public void Render() { }

		float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * HalfWidth, (position.y - 0.5f) * 2f * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(local.x / (2f * HalfWidth) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, transform.rotation * Vector3.forward);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
		}
	}
}
