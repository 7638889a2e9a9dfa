/*
 * Shows a loading panel with a spinning icon and text, optionally dimming the screen and blocking
 * input through its CanvasGroup. IsOpen guards both calls, so a repeated Open only updates the
 * text and mask, and a repeated Close does nothing. Close undoes the screen fade only when the
 * matching Open applied it.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

/// <summary>
/// Manages the overlay loading  spinner on the screen. Simlpy call Open/Close to control behavior.
/// </summary>
public class OverlaySpinner : BaseModule
{
	CanvasGroup group;
	Transform spinner;
	TextMeshProUGUI txt;
	Transform maskHide;
	Tweener panelTween;
	bool isScreenFaded;

	public bool IsOpen { get; private set; }


	public override void Init()
	{
		base.Init();

		group = go.GetComponent<CanvasGroup>();
		spinner = Get<Transform>(go, "bkg/imgSpinner");
		txt = Get<TextMeshProUGUI>(go, "bkg/txt");
		maskHide = Get<Transform>(go, "bkg/maskHide");

		IsOpen = false;
		go.SetActive(false);
		group.interactable = false;
		group.blocksRaycasts = false;
	}
	
	public override void Update()
	{
		base.Update();

		if (IsOpen)
		{
			// Uses unscaled time at 360 degrees per second, so the spinner keeps turning when
			// timeScale is 0.
			spinner.Rotate(0, 0, 360 * Time.unscaledDeltaTime);
		}
	}

	public void Open(bool isFadeScreen, bool isBlockControl, DTranslation copy, params object[] arguments)
	{
		Open(isFadeScreen, isBlockControl, true, copy, arguments);
	}
	
	public void Open(bool isFadeScreen, bool isBlockControl, bool isMasked, DTranslation copy, params object[] arguments)
	{
		txt.text = copy.Vars(arguments);
        maskHide.gameObject.SetActive(isMasked);

		// The text and mask above update even when already open. Fade, input blocking and the
		// fade-in tween are set only on the first Open.
		if (!IsOpen)
		{
			IsOpen = true;
			isScreenFaded = isFadeScreen;
			
			if (isFadeScreen)
			{
				UIManager.overlay.FadeScreen(true, Data.ani.popupIn.duration);
			}
			
			if (panelTween != null)
				panelTween.Kill();
			
			go.SetActive(true);
			group.interactable = isBlockControl;
			group.blocksRaycasts = isBlockControl;
			
			group.alpha = 0;
			panelTween = group.DOFade(1, Data.ani.trayOpen.duration * 2).SetCurve(Data.ani.trayOpen, "fade", 0.5f);
		}
	}
	
	public void Close()
	{
		if (IsOpen)
		{
			IsOpen = false;
			// Undoes the screen fade only if this spinner's Open applied it.
			if (isScreenFaded)
			{
				isScreenFaded = false;
				UIManager.overlay.FadeScreen(false, Data.ani.popupIn.duration);
			}
			
			if (panelTween != null)
				panelTween.Kill();
			
			go.SetActive(false);
			group.interactable = false;
			group.blocksRaycasts = false;
			
			panelTween = group.DOFade(0, Data.ani.trayClose.duration * 0.5f).SetCurve(Data.ani.trayClose, "fade", 0f);
		}
	}
}
