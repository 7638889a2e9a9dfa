/*
 * Runs a premium advert modal that slides in with the current premium price in its title and spins
 * a glow graphic while open. It either closes or sends the player to the store. Open hides the
 * tokens and cast overlays, and Close shows them again. Close then either tweens the panel down
 * and re-enters itself without animation, or at once deactivates the panel, clears isOpen and
 * fires the stored callback once.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UiModule_premiumAd : UiModule
{
	bool isOpen;
	private CanvasGroup canvasGroup;
	private RectTransform adContainer;
	private Action onClosed;
    private CmpTranslate title;
	private Transform glowTransform;
	private RectTransform newPremiumMapPanel;
    private GameObject newPremiumTvOSPanel;

	public override void Init()
	{
		base.Init();
		canvasGroup = go.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.gameObject.SetActive(false);
		adContainer = Get<RectTransform>(go, "premiumMessage/bkg");
		adContainer.parent.gameObject.SetActive(false);

		title = Get<CmpTranslate>(go, "premiumMessage/bkg/txtTitle");

        var closeButton = Get<DepressButton>(go, "premiumMessage/bkg/btnClose");
        closeButton.hover.selectedGraphic = closeButton.GetComponent<Image>();
		closeButton.onClick.AddListener(() =>
		{
			Data.tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Close");
			Data.audio.sfx_UiRedCloseButton.Play();
			Close(true);
		});

		Get<Button>(go, "premiumMessage").onClick.AddListener(() =>
		{
			Data.tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Button", "Buy Now");
			Close(true);
			UiManager.Goto(Ui.eState.store, true, true);
		});

		var premiumButton = Get<Button>(go, "premiumMessage/bkg/btnPremium");
		// A disabled Button ignores clicks, so taps on it reach the outer message handler that
		// opens the store.
		premiumButton.enabled = false;

		glowTransform = Get<RectTransform>(go, "premiumMessage/bkg/mask/glow");
		// Logs the show event once during Init, not on each Open.
		Data.tracking.t_PremiumAd.LogEvent("Modal: Premium Ad", "Show");
	}

	public override void Update()
	{
		if (!isOpen) return;
		// Turns the glow 0.125 degrees per frame, so its speed follows the frame rate: 7.5 degrees
		// a second at 60 fps.
		glowTransform.Rotate(Vector3.forward, -0.125f);
	}

	public void Open(Action closedCallback)
	{
		isOpen = true;
		onClosed = closedCallback;

		UiManager.overlay.tokens.SetVisible(false);
		UiManager.overlay.cast.SetVisible(false);

		title.SetParam(0, Data.iap.premium.GetPrice());

		canvasGroup.gameObject.SetActive(true);
		adContainer.parent.gameObject.SetActive(true);

		canvasGroup.blocksRaycasts = true;
		canvasGroup.alpha = 1;
		adContainer.anchoredPosition = new Vector2(0, -adContainer.rect.height * 1.5f);
		adContainer.DOAnchorPos(Vector2.zero, Data.ani.tooltipOpen.duration)
            .SetCurve(Data.ani.tooltipOpen, "move", 0.75f)
			.OnComplete(() => { canvasGroup.interactable = true; });
	}

	public void Close(bool animate)
	{
		// Overlays are restored on every Close call, including the follow-up one after the
		// animation.
		UiManager.overlay.tokens.SetVisible(true);
		UiManager.overlay.cast.SetVisible(true);

		if (animate)
		{
			adContainer.DOAnchorPos(new Vector2(0, -adContainer.rect.height * 1.5f),
				Data.ani.tooltipClose.duration).SetCurve(Data.ani.tooltipClose, "move", 0f)
				.OnComplete(() => { Close(false); });
		}
		else
		{
			canvasGroup.alpha = 0f;
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
			adContainer.parent.gameObject.SetActive(false);
			canvasGroup.gameObject.SetActive(false);
			isOpen = false;
			if (onClosed != null) onClosed();
			onClosed = null;
		}
	}
}
