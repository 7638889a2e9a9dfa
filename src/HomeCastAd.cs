/*
 * Shows and hides a modal cast promotion panel. Open activates it and slides the inner panel up
 * from below, enabling interaction only once the slide finishes. Close either tweens the panel
 * back down and then calls itself without animation, or hides everything at once and fires the
 * stored callback.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HomeCastAd : BaseModule {

	CanvasGroup canvasGroup;
	RectTransform castAd;

	System.Action onClosed;

	public override void Init() {
		base.Init();

		canvasGroup = go.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
		canvasGroup.gameObject.SetActive(false);
		castAd = Get<RectTransform>(go, "castMessage/bkg");
		castAd.parent.gameObject.SetActive(false);

		// Clicking the outer panel acts as a backdrop and closes with animation.
		Get<Button>(go, "castMessage").onClick.AddListener(delegate()
		{
			Close(true);
		});

		Get<Button>(go, "castMessage/bkg/imgCast/btnLearnMore").onClick.AddListener(delegate()
		{
			Main.OpenUrl("http://www.chromecast.com/tv", Main.LinkType.External);
		});
	}

	public void Open(Action closedCallback) {
		onClosed = closedCallback;

		canvasGroup.gameObject.SetActive(true);
		castAd.parent.gameObject.SetActive(true);

		canvasGroup.blocksRaycasts = true;
		canvasGroup.alpha = 1;
		// Starts one and a half panel heights below its anchor, so a 200-tall panel begins at y =
		// -300, fully out of view before sliding to zero.
		castAd.anchoredPosition = new Vector2(0, -castAd.rect.height * 1.5f);
		castAd.DOAnchorPos(Vector2.zero, Data.ani.tooltipOpen.duration).SetCurve(Data.ani.tooltipOpen, "move", 0.75f).OnComplete(delegate()
		{
			canvasGroup.interactable = true;
		});
	}

	public void Close(bool animate) {
		if ( animate ) {
			castAd.DOAnchorPos(new Vector2(0, -castAd.rect.height * 1.5f), Data.ani.tooltipClose.duration).SetCurve(Data.ani.tooltipClose, "move").OnComplete(delegate()
			{
				Close(false);
			});
		} else {
			canvasGroup.alpha = 0;
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;

			castAd.parent.gameObject.SetActive(false);
			canvasGroup.gameObject.SetActive(false);

			if ( onClosed != null )
				onClosed();
			// Clearing the callback means a later Close will not invoke it a second time.
			onClosed = null;
		}
	}
}
