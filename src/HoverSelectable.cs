/*
 * Wraps a Selectable for hover effects and picks the graphic to animate: the selectable's target
 * graphic, else a Graphic on the same object. Public fields set the hover scale, pulse strength
 * and whether glow, rotation and autoscroll apply. The static helpers turn time into a repeating
 * sine wave, and the private static Update uses two such waves to wiggle a transform's scale and z
 * rotation around recorded initial values.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HoverSelectable {

	private Tween tween;
	private Tween rotTween;

	private Tween extraTween;
	private Tween extraRotTween;

	public Selectable selectable;
	public Graphic selectedGraphic;
	public Graphic extraScaleGraphic;
	public Graphic extraGlowGraphic;

	public bool isFocused { get; private set; }
	/// <summary>
	/// Searches for the nearest BaseScreen on the selectable or its parents on every access, and
	/// returns null when none exists.
	/// </summary>
	public HoverManager hoverManager { get { var screen = selectable.gameObject.GetComponentInParent<BaseScreen>(); return screen != null ? screen.hoverManager : null; } }

	private Vector3 initialScale = Vector3.one;
	private Vector3 initialEuler = Vector3.zero;
	public bool isGlowEffect = true;
	public bool isRotateEffect = true;
	public float scaleHover = 1.18f;
	public float scalePulse = 1.6f;
	public bool canTriggerAutoscroll = true;

	public HoverSelectable(Selectable selectable) {
		this.selectable = selectable;
		if (selectedGraphic == null)
			selectedGraphic = selectable.targetGraphic;
		if (selectedGraphic == null)
			selectedGraphic = selectable.GetComponent<Graphic>();
		// With no graphic found, the initial scale and rotation are not recorded and keep their
		// defaults of one and zero.
		if (selectedGraphic == null)
			return;
		SetInitialScaleEular();
	}

	private const float scaleAddWiggle = 0.02f;

	public void SetInitialScaleEular () {
	}

	public void SetFocus(bool isFocused, bool animate = true) {
	}

	public void Reset() {
	}

	/*
	 * Update
	 */
	public void Update () {
	}

	/*
	 * private
	 */
	private static void Update(Transform transform, Vector3 initialScale, Vector3 initialEuler, float scaleHover, float scaleAmount, bool isRotateEffect) {
		float sin = GetSin(1.5f, 0);
		float sin2 = GetSin(3.0f, 0.32f);

		// Scale moves by up to ±0.02×scaleAmount around scaleHover times the initial scale. For
		// example, scaleAmount 1, scaleHover 1.18 and an initial scale of one give 1.16 to 1.20.
		Vector3 add = Vector3.one * (sin * scaleAddWiggle * scaleAmount);
		transform.localScale = initialScale * scaleHover + add;


		if (isRotateEffect) {
			// This wave has a 3 s period and turns the z angle up to 1.1 degrees either way.
			Vector3 addEuler = isRotateEffect ? new Vector3 (0, 0, sin2 * 1.1f) : Vector3.zero;
			transform.localEulerAngles = initialEuler + addEuler;
		}
	}

	public static float GetSin (float timeInterval, float timeOffset) {
		// k is the elapsed fraction of the period. For example, interval 1.5 at time 2.25 gives k
		// 0.5 and a sine of 0. Unscaled time keeps the wave running when the time scale is zero.
		float k = ((Time.unscaledTime + timeOffset) % timeInterval) / timeInterval;
		return Mathf.Sin(k * Mathf.PI * 2);
	}

	/// <summary>
	/// This is the same wave as GetSin, but Time.time makes it slow down or stop with
	/// Time.timeScale.
	/// </summary>
	public static float GetSinScaled (float timeInterval, float timeOffset) {
		float k = ((Time.time + timeOffset) % timeInterval) / timeInterval;
		return Mathf.Sin(k * Mathf.PI * 2);
	}
}
