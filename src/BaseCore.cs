/*
 * Base behaviour for UI objects: typed lookup of child components by path, button wiring, and
 * editor gizmos that outline the object at its parent canvas size with a name label and optional
 * rulers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class BaseCore : MonoBehaviour {

	public HoverManager hoverManager;

	public enum eRulerDir {top, bottom}


	public T Get <T>(string path)
	{
		return Get<T>(gameObject, path);
	}

	/// <summary>
	/// Searches only under go's transform by relative path; on a missing path or component it logs
	/// a warning and returns default(T), which is null for components.
	/// </summary>
	public static T Get <T>(GameObject go, string path)
	{
		Transform t = go.transform.Find(path);

		if (t != null) {

			if (t.GetComponent<T>() != null) {
				return t.GetComponent<T>();

			} else {
				Debug.LogWarning("Get<T>: the path '" + path + "' does not contain a component of " + typeof(T).Name);
			}

		} else if (!path.Contains("btnClose")) {
			Debug.LogWarning("Get<T>: the path '" + path + "' does not exist inside " + go.name.ToString());
		}

		return default(T);
	}

	public void LinkButton(string path, UnityEngine.Events.UnityAction action)
	{
		// Get returns null when the button is missing, so this line then throws rather than adding
		// a listener.
		Get<Button>(path).onClick.AddListener(action);
	}



	void OnDrawGizmos () {

		hoverManager.OnDrawGizmos();

		if (Application.isPlaying == true){
			return;
		}
	}



	/* GIZMOS */


	void DrawGizmos (bool isSelected)
	{
		Gizmos.color = Color.cyan;

		if (!canDraw) { return; }

		Vector2 size = GetSize();

		Gizmos.DrawWireCube(
			this.transform.position,
			new Vector3(size.x, size.y)
		);

		Vector2 iconSize = new Vector2(0f, 64f);
		// Top-left corner of the outlined area; the label sits 48 units above it (32 + 16 from the
		// next line).
		Vector3 iconPos = transform.position + new Vector3((size.x * -0.5f), size.y * 0.5f);
		Vector3 iconPos2 = iconPos + new Vector3(iconSize.x, iconSize.y/2f) + (Vector3.up * iconSize.y)/4;
		string show = "# " + name.ToString();

		if (this is BaseScreen) {
			BaseScreen baseScreen = (BaseScreen) this;

			if (baseScreen.showTokens == true) {
				// Token icon lands 64 down and 32 right of the label, about 16 below and 32 right
				// of the corner.
				Gizmos.DrawIcon(iconPos2 - Vector3.up * 64f + Vector3.right * 32f, "gizmo_icon_token", false);
			}
		}

		ToolsGizmo.Text(iconPos2, show, false, Color.cyan);
	}

	void DrawRuler (Color color, eRulerDir dir, float offset, bool isSelected) {

		Vector2 size = GetSize();

		// Offset is given against a 960-unit height and scaled to the real one: offset 100 on a
		// 1920-high canvas becomes 200.
		offset = (offset/960f) * size.y;

		if (dir == eRulerDir.top) {

			// A top ruler is moved down from the top edge by offset, and a bottom ruler up from
			// the bottom edge.
			Vector3 A = transform.position + new Vector3((size.x*-1)/2, size.y/2) + transform.up * (offset * -1);
			Vector3 B = transform.position + new Vector3(size.x/2, size.y/2) + transform.up * (offset * -1);
			Gizmos.color = color;
			DrawRuler(A, B);

		} else if (dir == eRulerDir.bottom) {

			Vector3 A = transform.position + new Vector3((size.x*-1)/2, (size.y*-1)/2) + transform.up * offset;
			Vector3 B = transform.position + new Vector3(size.x/2, (size.y*-1)/2) + transform.up * offset;
			Gizmos.color = color;
			DrawRuler(A, B);
		}
	}

	void DrawRuler (Vector3 A, Vector3 B) {

		Gizmos.DrawLine(
			A, B);
	}

	Vector2 GetSize()
	{

		if(gameObject.transform.parent != null) {

			GameObject parent = gameObject.transform.parent.gameObject;

			if (parent.GetComponent<Canvas>() != null) {

				Canvas canvas = parent.GetComponent<Canvas>();
				// Uses only the x scale, so both axes are assumed to scale alike.
				float scale = ((RectTransform) canvas.transform).localScale.x;
				return ((RectTransform) canvas.transform).sizeDelta * scale;
			}

		}

		// Without a canvas parent a 64×64 placeholder size is used.
		return Vector2.one * 64f;
	}

	public bool canDraw {

		get {

			if(gameObject.transform.parent != null){

				GameObject parent = gameObject.transform.parent.gameObject;

				if(parent.GetComponent<Canvas>()!=null){
					return true;
				}
			}

			return false;
		}

	}
}
