/*
 * Shows a cast advert panel that slides up from below and slides back down when tapped, with a
 * learn-more button that opens an external link. Open stores a callback and activates the panel.
 * Close with animation tweens the panel down and then calls itself without animation. That second
 * call deactivates everything and fires the callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_castAd : UiModule
{
    private CanvasGroup canvasGroup;
    private RectTransform castAd;
    private Action onClosed;

    public override void Init()
    {
        base.Init();
        canvasGroup = go.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.gameObject.SetActive(false);
        castAd = Get<RectTransform>(go, "castMessage/bkg");
        castAd.parent.gameObject.SetActive(false);

        Get<Button>(go, "castMessage").onClick.AddListener(() => { Close(true); });
        Get<Button>(go, "castMessage/bkg/imgCast/btnLearnMore").onClick.AddListener(() => { Main.OpenUrl("http://www.chromecast.com/tv", Main.LinkType.External); });
    }

    public void Open(Action closedCallback)
    {
        onClosed = closedCallback;
        canvasGroup.gameObject.SetActive(true);
        castAd.parent.gameObject.SetActive(true);

        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1;
        // Starts one and a half panel heights below its resting place, e.g. 300 units down for a
        // 200-unit panel. The tween then brings it back to zero.
        castAd.anchoredPosition = new Vector2(0, -castAd.rect.height * 1.5f);
        castAd.DOAnchorPos(Vector2.zero, Data.ani.tooltipOpen.duration).SetCurve(Data.ani.tooltipOpen, "move", 0.75f).OnComplete(() => { canvasGroup.interactable = true; });
    }

    public void Close(bool animate)
    {
        if (animate)
        {
            castAd.DOAnchorPos(new Vector2(0, -castAd.rect.height * 1.5f), Data.ani.tooltipClose.duration).SetCurve(Data.ani.tooltipClose, "move", 0f)
                .OnComplete(() => { Close(false); });
        }
        else
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            castAd.parent.gameObject.SetActive(false);
            canvasGroup.gameObject.SetActive(false);
            if (onClosed != null) onClosed();
            // Clearing the callback after calling it keeps a repeated close from firing it twice.
            onClosed = null;
        }
    }
}
