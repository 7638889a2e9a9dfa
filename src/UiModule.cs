/*
 * Base for a UI module: subclasses override Init, Enter, Exit and Update. The tray callbacks keep
 * isTrayOpen, the hover auto-scroll pause and the owning Ui's current tray in step, and close any
 * open tooltip.
 */
using UnityEngine;

public class UiModule {
	public GameObject go;
	public Ui_BaseTray.eTray trayType;
	public Ui uiState;
	public bool isMoveVertical;
	public bool canAutoScroll = true;

	public bool isTrayItem { get {
			return (trayType != Ui_BaseTray.eTray.none);
		} }
	public bool isTrayOpen { get ; private set; }
	public bool updateWhenClosed { get; protected set ; }

	public virtual void Init() {}

	public virtual void Enter() {}

	public virtual void Exit() {
		isTrayOpen = false;
	}

	public virtual void Update() {}

	public virtual void OnOpenTray() {
		isTrayOpen = true;
		UiManager.overlay.tooltip.Close();

		// A module that sets canAutoScroll to false pauses hover auto-scroll while its tray is
		// open; OnCloseTray lifts the pause.
		HoverManager.autoScrollPaused = !canAutoScroll;
	}

	public virtual void OnCloseTray() {
		isTrayOpen = false;
		UiManager.overlay.tooltip.Close();

		HoverManager.autoScrollPaused = false;
		if(trayType != Ui_BaseTray.eTray.gameStatus) {
			UiManager.current.hoverManager.DisableFreeze("tray_" + trayType.ToString());
		}
		uiState.currentTray = Ui_BaseTray.eTray.none;
	}

	public virtual void CloseTray() {
		// Asks the manager to close only when this module's tray is the one currently open.
		if(UiManager.current.currentTray == trayType) {
			UiManager.current.CloseTray(trayType);
		}
	}

	public T Get<T>(RectTransform t, string path) {
		return Get<T>(t.gameObject, path);
	}

	public T Get<T>(GameObject go, string path) {
		Transform tr = go.transform.Find(path);
		if(tr != null) {
			if(tr.GetComponent<T>() != null) {
				return tr.GetComponent<T>();
			} else {
				Debug.LogWarning("Get<T>: the path '" + path + "' does not contain a component of " + typeof(T).Name);
			}
		} else {
			Debug.LogWarning("Get<T>: the path '" + path + "' does not exist inside " + go.name);
		}
		// A missing path or component logs a warning and returns default(T), which is null for
		// component types.
		return default(T);
	}

	public RectTransform rectTransform {
		get {
			return (RectTransform)go.transform;
		}
	}
}
