/*
 * Base for plain, non-MonoBehaviour UI parts owned by a screen: it tracks whether the part belongs
 * to a tray and whether that tray is open, resets hover and translations on Enter, toggles
 * auto-scroll and hover freezes as the tray opens and closes, and looks up child components by
 * path.
 */
using UnityEngine;

public class BaseModule {

	#region -= tray =-

    public BaseTray.eTray trayType;
    public bool isTrayItem {
        // Any tray type other than none marks the module as a tray item.
        get { return trayType != BaseTray.eTray.none; }
    }

    public bool isTrayOpen { get; private set; }
	#endregion

	public bool isMoveVertical;
	public GameObject go;
	public BaseScreen uiState;
	public bool updateWhenClosed { get; protected set; }
    public bool canAutoScroll = true;


    RectTransform _rectTransform;
    public RectTransform rectTransform {
        get {
            if (_rectTransform == null) {
                // Cached on first access; the cast requires go to carry a RectTransform.
                _rectTransform = (RectTransform) go.transform;
            }
            return _rectTransform;
        }
    }

    public virtual void Init(){}
    public virtual void Enter(){
        if (Platform.isTvOS && go != null) {
            HoverManager.ResetForGameObject(go);
        }

        if (go != null){
				// Passing true includes inactive children, so hidden text is also refreshed each
				// time the module is entered.
				var translations = go.GetComponentsInChildren<TranslationComponent>(true);
				for (int i = 0, c = translations.Length; i < c; i++){
					translations[i].Check(true, true);
				}
			}
    }
    public virtual void Exit(){
        isTrayOpen = false;

        if (Platform.isTvOS && go != null) {
            HoverManager.ResetForGameObject(go);
        }
    }

    public virtual void Update(){}

    public virtual void OnOpenTray (){
        isTrayOpen = true;
        UIManager.overlay.tooltip.Close();
        // Auto-scroll stays paused for the tray's lifetime when the module disallows it; closing
        // always resumes it.
        HoverManager.autoScrollPaused = !canAutoScroll;
    }

    public virtual void OnCloseTray(){
        isTrayOpen = false;
        UIManager.overlay.tooltip.Close();
        HoverManager.autoScrollPaused = false;
        // Releases the hover freeze keyed "tray_" plus the tray type; the gameStatus tray is
        // skipped.
        if (trayType != BaseTray.eTray.gameStatus) {
            UIManager.current.hoverManager.DisableFreeze("tray_" + trayType);
        }
        uiState.currentTray = BaseTray.eTray.none;
    }

    public virtual void CloseTray(){
		// Closes only when this module's tray is the one currently open on the active screen.
		if (UIManager.current.currentTray == trayType){
			UIManager.current.CloseTray(trayType);
		}
	}

	public virtual void Show(){
		go.SetActive(true);
	}

	public virtual void Hide(){
		go.SetActive(false);
	}










	public T Get <T>(string path)
	{
        return this.Get<T>(go, path);
	}

	public T Get <T>(RectTransform t, string path){return Get<T>(t.gameObject, path);}
    /// <summary>
    /// Same lookup as BaseCore.Get, but every missing path is warned about, with no exception for
    /// close buttons.
    /// </summary>
    public T Get <T>(GameObject go, string path)
	{
		Transform t = go.transform.Find(path);

		if (t != null) {

			if (t.GetComponent<T>() != null) {
				return t.GetComponent<T>();

			} else {
				Debug.LogWarning("Get<T>: the path '" + path + "' does not contain a component of " + typeof(T).Name);
			}

		} else {
			Debug.LogWarning("Get<T>: the path '" + path + "' does not exist inside " + go.name);
		}

		return default(T);
	}
}
