/*
 * Wraps one die's scene objects: the container transform with its Animation, the glow transform,
 * and the body and glow renderers. Initialize must run first. It gives each renderer its own
 * material copy, records the starting position and rotation, and hides the die. The texture and
 * offset calls then act on those copies, while material and glowMaterial return the templates that
 * were passed in.
 */
using UnityEngine;

// Handles a specific die instance.

public class GameDie
{
	private Transform _container;
	private Transform _glow;

	private Material _material;
	private Material _glowMaterial;

	private MeshRenderer _renderer;
	private MeshRenderer _glowRenderer;

	private Animation _animation;

	private Vector3 _initialPosition;
	private Vector3 _initialRotation;

	public bool isVisible
	{
		get
		{
			return _container.gameObject.activeSelf;
		}
	}

	public Transform container { get { return _container; } }
	public Transform glow { get { return _glow; } }

	/// <summary>
	/// Returns the template passed to Initialize, not the renderer's per-die copy.
	/// </summary>
	public Material material { get { return _material; } }
	public Material glowMaterial { get { return _glowMaterial; } }
	public Animation animation { get { return _animation; } }
	public Vector3 initialPosition { get { return _initialPosition; } }
	public Vector3 initialRotation { get { return _initialRotation; } }

	// Triggers once; Caches variable references.

	public void Initialize (Transform container, Transform glow, MeshRenderer renderer, MeshRenderer glowRenderer, Material material, Material glowMaterial)
	{
		_container = container;
		_glow = glow;

		_renderer = renderer;
		_glowRenderer = glowRenderer;

		_material = material;
		_glowMaterial = glowMaterial;

		// The copies let each die hold its own face and colour offset, independent of the other
		// dice.
		_renderer.sharedMaterial = new Material (_material);
		_glowRenderer.sharedMaterial = new Material (_glowMaterial);

		_animation = _container.GetComponent<Animation> ();

		// Captured once, so each round can put the die back at this spot.
		_initialPosition = _container.localPosition;
		_initialRotation = _container.localEulerAngles;

		// The die starts tiny and hidden until a round sets its scale.
		_container.localScale = Vector3.one * 0.1f;

		Hide ();
	}

	// Shows the die container. (AKA Actual Die & Die Glow)

	public void Show ()
	{
		_container.gameObject.SetActive (true);
	}

	// Hides the die container. (AKA Actual Die & Die Glow)

	public void Hide ()
	{
		_container.gameObject.SetActive (false);
	}

	// Saves the texture references that will be used when assigning textures.

	public void SetTextures (Texture die, Texture glow)
	{
		_renderer.sharedMaterial.SetTexture ("_MainTex", die);
		_glowRenderer.sharedMaterial.SetTexture ("_MainTex", glow);
	}

	// Texture Index Assigner.
	// ================================================

	public void SetTextureIndex (int idxValue, bool updateGlow = false)
	{
		// Uses colour index 0.
		SetTextureIndex (idxValue, 0, updateGlow);
	}

	public void SetTextureIndex (int idxValue, int idxColor, bool updateGlow = false)
	{
		SetTextureIndex (_renderer.sharedMaterial, idxValue, idxColor);

		if (updateGlow)
			SetTextureIndex (_glowRenderer.sharedMaterial, idxValue, idxColor);
	}

	public void SetTextureIndex (Material mat, int idxValue, int idxColor)
	{
		// x moves one sixth of the texture per value, starting from value 2: value 3 gives 170.67
		// / 1024 ≈ 0.167. y moves by -160/1024 ≈ -0.156 per colour index.
		float x = (idxValue - 2) * (1024 / 6f) / 1024f;
		float y = (idxColor * -160f) / 1024f;

		// Horizontal tiling is (1024/6)/128 ≈ 1.33; vertical tiling is 1.
		mat.SetTextureScale ("_MainTex", new Vector2 ((1024f / 6f) / 128, 1));
		mat.SetTextureOffset ("_MainTex", new Vector2 (x, y));
	}

	// ================================================

	public void SetTextureIntensity (Material mat, float intensity)
	{
		mat.SetFloat ("_Intensity", intensity);
	}

	public void SetPosition (Vector3 position)
	{
		_container.localPosition = position;
	}

	public void SetRotation (Vector3 rotation)
	{
		_container.localEulerAngles = rotation;
	}

	public void SetScale (Vector3 scale)
	{
		_container.localScale = scale;
	}
}
