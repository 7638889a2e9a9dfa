/*
 * A translation component whose text is the user's rating from RiskUser rather than a copy entry.
 * In the editor it draws a cyan frame, an icon and a fixed USER_RATING label when the camera is
 * zoomed in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * This is a special component that translates a UI textfield component as a rating
 * Ex.  <Component> TMPro.TextMeshProUGUI </Component>
 */
public class RatingTranslationComponent : TranslationComponent {
	/// <summary>
	/// Nothing here updates idMatched, so the rating is written whenever the inherited isMatched
	/// check is false or a refresh is forced; doUpdateText is ignored.
	/// </summary>
	public override void Check (bool doForce = false, bool doUpdateText = true){
		if (!isMatched || doForce) {
			SetValue (RiskUser.GetRating ());
		}
	}

	void OnDrawGizmos() {
		if (!gameObject.activeSelf) {
			return;
		}

		if (!Application.isPlaying) {
			Gizmos.color = Color.cyan;
			Rect rect = GetRect (true);
			Vector3 pos = new Vector3 (rect.x - rect.width / 2f, rect.y + rect.height / 2f) + Vector3.up*24f;
			if (IsCloseZoom) {
				Gizmos.DrawWireCube (new Vector3(rect.x, rect.y), new Vector3(rect.width, rect.height, 1f));
				ToolsGizmo.Text ( pos + Vector3.up*8f, "USER_RATING", false, Gizmos.color);
				Gizmos.DrawIcon (pos, "gizmo_icon_translate", false);
			}
		}
	}

	/// <summary>
	/// Same math as TranslationComponent.GetRect: world position plus the rect's local centre, with
	/// both sizes scaled by the parent canvas's x scale in world mode.
	/// </summary>
	public Rect GetRect (bool isWorld) {

		Canvas canvas = gameObject.GetComponentInParent<Canvas> ();
		if (canvas != null && gameObject.transform is RectTransform) {
			RectTransform rt = (RectTransform)gameObject.transform;

			float x = transform.position.x + rt.rect.center.x;
			float y = transform.position.y + rt.rect.center.y;
			float w = rt.rect.width;
			float h = rt.rect.height;

			if (isWorld) {
				RectTransform canvasRT = (RectTransform)canvas.transform;
				float newScale = canvasRT.localScale.x;
				w *= newScale;
				h *= newScale;
			}
			return new Rect (x, y, w, h);
		}
		return new Rect (0f, 0f, 0f, 0f);
	}

	public static bool IsCloseZoom {
		get {
			const float t = 1800f;
			if (Camera.current != null && Camera.current.orthographic) {
				return (Camera.current.orthographicSize * 2f <= t);
			}
			return false;
		}
	}
}
