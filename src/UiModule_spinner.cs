/*
 * Shows a loading spinner that fades in, spins with unscaled time, and can dim the screen and
 * block input behind it. Calls to Open while it is already open only replace the text and mask
 * state. Close undoes the screen fade only when the matching Open requested it, and it resets
 * input blocking.
 */
using DG.Tweening;
using MyUtils;
using UnityEngine;

public class UiModule_spinner : UiModule {

	private CanvasGroup group;
	private Transform spinner;
	private TMPro.TextMeshProUGUI txt;
	private Transform maskHide;

	public bool IsOpen { get; private set; }
	private Tweener panelTween;
	private bool isScreenFaded;

	public override void Init () {
		base.Init ();

		group = go.GetComponent<CanvasGroup> ();
		spinner = Get<Transform> (go, "bkg/imgSpinner");
		txt = Get<TMPro.TextMeshProUGUI>(go, "bkg/txt");
		maskHide = Get<Transform> (go, "bkg/maskHide");

		IsOpen = false;
		go.SetActive (false);
		group.interactable = false;
		group.blocksRaycasts = false;
	}

	public override void Update () {
		base.Update ();
		if (IsOpen) {
			// Turns one full revolution per real second. Unscaled time keeps it spinning when the
			// game time scale is zero.
			spinner.Rotate (0f, 0f, 360f * Time.unscaledDeltaTime);
		}
	}


	public void Open(bool isFadeScreen, bool isBlockControl, DTranslation copy, params object[] arguments) {
		Open (isFadeScreen, isBlockControl, true, copy, arguments);
	}
	public void Open(bool isFadeScreen, bool isBlockControl, bool isMasked, DTranslation copy, params object[] arguments) {
		txt.text = copy.Vars (arguments);

		maskHide.gameObject.SetActive(isMasked);

		if (!IsOpen) {
			IsOpen = true;
			// Is remembered so that Close unfades only a fade this spinner started, and does not
			// clear one owned by a popup.
			isScreenFaded = isFadeScreen;
			if (isFadeScreen) {
				UiManager.overlay.FadeScreen (true, Data.ani.popupIn.duration);
			}
			if (panelTween != null) panelTween.Kill (false);
			go.SetActive (true);
			// Sets both flags together, so the spinner either swallows clicks or lets them through
			// to the UI underneath.
			group.interactable = isBlockControl;
			group.blocksRaycasts = isBlockControl;
			group.alpha = 0;
			panelTween = group.DOFade (1f, Data.ani.trayOpen.duration*2).SetCurve (Data.ani.trayOpen, "fade", 0.5f);
		}
	}
	public void Close() {
		if (IsOpen) {
			IsOpen = false;
			if (isScreenFaded) {
				isScreenFaded = false;
				UiManager.overlay.FadeScreen (false, Data.ani.popupIn.duration);
			}
			if (panelTween != null) panelTween.Kill (false);
			go.SetActive (false);
			group.interactable = false;
			group.blocksRaycasts = false;
			panelTween = group.DOFade (0f, Data.ani.trayClose.duration*0.5f).SetCurve (Data.ani.trayClose, "fade");
		}
	}
}
