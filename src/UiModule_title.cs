/*
 * Runs a title toaster that drops in from above the screen and, unless told to stay, goes back up
 * after a delay. Init parks the panel one height above its resting place. Open restarts a
 * coroutine that waits a quarter second of real time, sets the text and slides it in. Close slides
 * it back up and deactivates it once the tween ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MyUtils;
using UnityEngine;

/// <summary>
/// Toaster popup telling whats happening on the screen.
/// </summary>
public class UiModule_title : UiModule {

	private RectTransform rt;
	private TMPro.TextMeshProUGUI txt;
	private UnityEngine.UI.Image bkg;

	private Tweener lastTween;
	private IEnumerator lastCaroutine;

	/// <summary>
	/// Is set true as soon as Open is called, so it already reads true during the quarter-second
	/// delay before the panel appears.
	/// </summary>
	public bool isOpen = false;

	public override void Init() {
		bkg = Get<UnityEngine.UI.Image> (go, "bkg");
		txt = Get<TMPro.TextMeshProUGUI> (go, "txt");

		rt = (RectTransform)go.transform;
		rt.anchoredPosition = Vector2.up * rt.sizeDelta.y;
		rt.gameObject.SetActive (false);
	}

	public void Open(DTranslation copy, params object[] arguments) {
		Open (false, copy, arguments);
	}
	public void Open(bool isStayOpen, DTranslation copy, params object[] arguments) {
		isOpen = true;

		// A new Open cancels any pending sequence, so rapid calls show only the latest title.
		if (lastCaroutine != null) UiManager.instance.StopCoroutine (lastCaroutine);
		lastTween.Kill (false);

		lastCaroutine = ISequenceOpen (isStayOpen, copy.Vars(arguments));
		UiManager.instance.StartCoroutine (lastCaroutine);
	}
	public void Close() {
		if (!isOpen)
			return;

		isOpen = false;

		// Stopping the open sequence first keeps its own timed Close from firing after this one.
		if (lastTween != null || lastCaroutine != null) {
			UiManager.instance.StopCoroutine (lastCaroutine);
			lastTween.Kill (false);
		}

		lastTween = DOTween.To (
			() => rt.anchoredPosition,
			x => rt.anchoredPosition = x,
			Vector2.up * rt.sizeDelta.y,
			Data.ani.titleOut.duration
		).OnComplete (
			() => {
				rt.gameObject.SetActive (false);
			}
		);
		lastTween.SetCurve (Data.ani.titleOut, "y");
	}

	IEnumerator ISequenceOpen(bool isStayOpen, string title) {
		yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.25f));
		rt.gameObject.SetActive (true);

		txt.text = title;
		lastTween = DOTween.To (
			() => rt.anchoredPosition,
			x => rt.anchoredPosition = x,
			Vector2.up * 0f,
			Data.ani.titleIn.duration
		);
		lastTween.SetCurve (Data.ani.titleIn, "y");

		if (!isStayOpen) {
			// Non-staying titles are visible for two real seconds after the slide-in starts, then
			// close themselves.
			yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(2f));
			Close ();
		}
	}

}
