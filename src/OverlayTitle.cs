/*
 * Slides a title banner down into view and back up out of sight. Open cancels any pending open and
 * running tween, then runs a coroutine on UIManager that waits a quarter second, sets the text and
 * tweens in. Unless told to stay open, it waits two more seconds and calls Close, which tweens the
 * banner back up and then deactivates it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class OverlayTitle : BaseModule
{
	private RectTransform rt;
	private TextMeshProUGUI txt;
	private Image bkg;
	private Tweener lastTween;
	private IEnumerator lastCaroutine;
	public bool isOpen;


	public override void Init()
	{
		bkg = Get<Image> (go, "bkg");
		txt = Get<TextMeshProUGUI> (go, "txt");
		rt = (RectTransform)go.transform;
		// Parks the banner one height above its anchor, the hidden position that Close tweens back
		// to.
		rt.anchoredPosition = Vector2.up * rt.sizeDelta.y;
		rt.gameObject.SetActive (false);
	}

	public void Open(DTranslation copy, params object[] arguments)
	{
		Open (false, copy, arguments);
	}

	public void Open(bool isStayOpen, DTranslation copy, params object[] arguments)
	{
		isOpen = true;
		if (lastCaroutine != null)UIManager.instance.StopCoroutine (lastCaroutine);
		lastTween.Kill ();
		// The arguments are filled into the copy here, before the opening delay starts.
		lastCaroutine = ISequenceOpen (isStayOpen, copy.Vars (arguments));
		UIManager.instance.StartCoroutine (lastCaroutine);
	}


	public void Close()
	{
		// A second Close returns at once and does not restart the out-tween.
		if (!isOpen)return;
		isOpen = false;
		if (lastTween != null || lastCaroutine != null)
		{
			UIManager.instance.StopCoroutine (lastCaroutine);
			lastTween.Kill ();
		}
		lastTween = DOTween.To (() => rt.anchoredPosition, x => rt.anchoredPosition = x, Vector2.up * rt.sizeDelta.y, Data.ani.titleOut.duration).SetCurve(Data.ani.titleOut);
		lastTween.OnComplete (() => {
			rt.gameObject.SetActive(false); 
		});
	}


	private IEnumerator ISequenceOpen(bool isStayOpen, string title)
	{
		yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (0.25f));
		rt.gameObject.SetActive (true);
		txt.text = title;
		lastTween = DOTween.To (() => rt.anchoredPosition, x => rt.anchoredPosition = x, Vector2.up * 0f, Data.ani.titleIn.duration).SetCurve(Data.ani.titleIn);
		if(!isStayOpen)
		{
			yield return UIManager.instance.StartCoroutine (ToolsCoroutine.WaitForRealSeconds (2f));
			Close();
		}
	}
}
