using UnityEngine;
using UnityEngine.UI;

using TMPro;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(CanvasGroup))]
public class BaseScreenCast : MonoBehaviour {
	[HideInInspector]
	private eState _state;
	[HideInInspector]
	public Canvas canvas;
	[HideInInspector]
	public bool isActive;

	public BaseScreenCast (eState state) {
		this._state = state;
	}

	public eState state {
		get {
			return _state;
		}
	}

	public virtual void Init () {
		canvas = transform.parent.gameObject.GetComponent<Canvas>();
		(gameObject.transform as RectTransform).anchoredPosition = Vector2.zero;
	}

	public virtual void Enter () {
		UIManager.SetUiGameObjectActive(gameObject, true);
		isActive = true;

		// translation
		var translations = gameObject.GetComponentsInChildren<TranslationComponent>();
		foreach (var item in translations) {
			item.Check(true, true);
		}
	}

	public virtual void Exit () {
		UIManager.SetUiGameObjectActive(gameObject, false);
		isActive = false;
	}

	protected virtual void Update () {

	}

	public enum eState {
		game,
		idle,
		settingsPlayers,
		settingsMap,
		gameEnd,
	}

	public T Get<T>(string path) {
		return Get<T>(gameObject, path);
	}
	public static T Get<T> (GameObject go, string path) {
		var trans = go.transform.Find(path);
		if (trans != null) {
			if (trans.GetComponent< T>() != null) {
				return trans.GetComponent<T>();
			}
			else {
				Debug.Log("Get<T>: the path '" + path + "' does not contain a component of " + typeof(T).Name);
				return default(T);
			}
		} else {
			return default(T);
		}
	}

#if UNITY_EDITOR

	public enum eRulerDir {
		top,
		bottom,
	}

	private void OnDrawGizmos () {
		if (Application.isPlaying)
			return;
	}

	private void DrawGizmos (bool isSelected) {
		Gizmos.color = Color.cyan;
		if (!isSelected)
			Gizmos.DrawCube(transform.position, Vector3.one * 24);
		if (canDraw) {
			var size = GetSize ();
			Gizmos.DrawWireCube(transform.position, new Vector3(size.x, size.y));

			Vector2 labelSize = new Vector2(0, 64);
			Vector3 labelPos = transform.position + new Vector3(size.x * -0.5f, size.y * 0.5f);
			Vector3 positionText = labelPos + new Vector3(labelSize.x, labelSize.y / 2) + Vector3.up * labelSize.y / 4;

			string text = "CC# " + state;
			ToolsGizmo.Text(positionText, text, false, Color.cyan);
			DrawRuler(Color.cyan, eRulerDir.top, 180, isSelected);
			DrawRuler(Color.cyan, eRulerDir.bottom, 180, isSelected);
		}
	}

	private void DrawRuler (Color color, eRulerDir dir, float offset, bool isSelected) {

		var size = GetSize();
		offset = offset / 720f * size.y;

		if (dir == eRulerDir.top) {
			Vector3 from = transform.position + new Vector3(-size.x / 2, size.y / 2) + transform.up * -offset;
			Vector3 to = transform.position + new Vector3(size.x / 2, size.y / 2) + transform.up * -offset;

			Gizmos.color = color;
			DrawRuler(from, to);
		} else if (dir == eRulerDir.bottom) {
			Vector3 from = transform.position + new Vector3(-size.x / 2, -size.y / 2) + transform.up * offset;
			Vector3 to = transform.position + new Vector3(size.x / 2, -size.y / 2) + transform.up * offset;

			Gizmos.color = color;
			DrawRuler(from, to);
		}
	}

	private void DrawRuler (Vector3 A, Vector3 B) {
		Gizmos.DrawLine(A, B);
	}

	private Vector2 GetSize () {
		if(gameObject.transform.parent != null) {
			GameObject canvasGo = gameObject.transform.parent.gameObject;
			if (canvasGo.GetComponent<Canvas>() != null) {
				Canvas c = canvasGo.GetComponent<Canvas>();
				var area = (c.transform as RectTransform);
				float realscaleReference = area.localScale.x;

				var sizeReference = (c.transform as RectTransform).sizeDelta;
				return sizeReference * realscaleReference;
			}
		}
		return Vector2.one * 64;
	}

	public bool canDraw { get {
		if(gameObject.transform.parent != null) {
			GameObject canvasGo = gameObject.transform.parent.gameObject;
			if (canvasGo.GetComponent<Canvas>() != null) {
				return true;
			}
		}
		return false;
	}}
#endif
}
