/*
 * Converts a world position seen by a scene camera into canvas units measured from the canvas
 * centre.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tweaning of unity's stuff
/// </summary>
public class UiTools {
	private static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();

	private static float cached_screenRatioW = 0f;
	private static float cached_screenRatioH = 0f;
	private static Vector3 cached_posView = Vector3.zero;
	private static bool isCached = false;

	public static Vector3 GetWorldPosViaWorldCamToGuiCam(Camera camScene, Canvas canvas, Vector3 posWorld){
		return GetWorldPosViaWorldCamToGuiCam (camScene, canvas, posWorld, (float)Screen.width, (float)Screen.height);
	}

	/// <summary>
	/// Viewport coordinates from 0 to 1 are scaled to canvas size and shifted by half, and z is
	/// dropped. For example, 1920x1080 with reference height 960 gives a 1706.7x960 area, so
	/// viewport (1,1) maps to (853.3, 480) and (0.5,0.5) maps to the origin.
	/// </summary>
	public static Vector3 GetWorldPosViaWorldCamToGuiCam(Camera camScene, Canvas canvas, Vector3 posWorld, float screenWidth, float screenHeight){
		CheckCached (canvas, screenWidth, screenHeight);
		cached_posView = camScene.WorldToViewportPoint (posWorld);
		cached_posView.x *= cached_screenRatioW;
		cached_posView.y *= cached_screenRatioH;
		cached_posView.x -= cached_screenRatioW/2f;
		cached_posView.y -= cached_screenRatioH/2f;
		cached_posView.z = 0f;
		return cached_posView;
	}

	private static void CheckCached (Canvas canvas, float screenWidth, float screenHeight) {
		// Computed only once: later calls reuse the first canvas and screen size, even if either
		// changes.
		if(!isCached){
			CanvasScaler scaler = canvas.gameObject.GetComponent<CanvasScaler>();
			float rate = scaler.referenceResolution.y / screenHeight;
			cached_screenRatioW = screenWidth * rate;
			cached_screenRatioH = screenHeight * rate;
			isCached = true;
		}
	}
}
