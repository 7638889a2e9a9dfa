/*
 * Shows one modal tooltip beside a UI element. Open splits translated copy into a title line and a
 * body, fades the screen, and after an optional delay lays the tip against a side of the target
 * and slides it in. While the tip is open, the target and the pressed CmpTooltip are moved under
 * this module, and sentinel placeholders hold their old slots. Update pins both to their sentinels
 * each frame. Close puts them back, re-enables their layout components, fades out and fires a
 * one-shot closed callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UiModule_tooltip : UiModule
{
    /// <summary>
    /// Where the tip sits relative to its target. SetLayout resolves auto, topOrBottom and
    /// leftOrRight from the free screen space.
    /// </summary>
    public enum eEdge
    {
        auto,
        top,
        left,
		bottom,
		right,
		centerFromTop,
		centerFromBottom,
        topOrBottom,
		leftOrRight
    }

	/// <summary>
	/// Open is refused within this many seconds of the previous open; it is also the screen fade
	/// time.
	/// </summary>
	private const float tFade = 0.5f;
	/// <summary>
	/// The screen fade delay on close, and the length of the alpha fade-out.
	/// </summary>
	private const float tFadeDelay = 0.25f;

	private CanvasGroup canvasGroup;
    private GameObject tipContainer;
    private RectTransform rtContainer;
    private RectTransform rtArrow;
    private TMPro.TextMeshProUGUI txtBody;
    private TMPro.TextMeshProUGUI txtTitle;
    private Tweener lastTweenA;
    private Tweener lastTweenB;
	private float timeOpenStart;
	private float timeCloseStart;

	private RectTransform target;
	private Transform targetParent;
	/// <summary>
	/// Placeholder left in the target's original parent, holding its sibling slot and local
	/// transform while the target is moved. It is created once, together with tooltipSentinel.
	/// </summary>
	private RectTransform sentinel;
	private Vector3 offsetPosTween = Vector3.zero;
	/// <summary>
	/// Set only by the CmpTooltip overload of Open and cleared by Close.
	/// </summary>
	private CmpTooltip activeTooltip;
	private Tween delayedOpen;
	private Transform tooltipParent;
	private RectTransform tooltipSentinel;
    /// <summary>
    /// Fires once: the fade-out completion clears it before calling it.
    /// </summary>
    private System.Action onTooltipClosed;


    public override void Init()
    {
        canvasGroup = go.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;

        rtContainer = Get<RectTransform>(go, "tip/bkg");
        rtArrow = Get<RectTransform>(go, "tip/bkg/arrow");

        tipContainer = Get<Transform>(go, "tip").gameObject;
        var data = tipContainer.GetComponent<HoverButton>();
        data.onClick.AddListener(OnTipPressed);
		// The tip's hover button has its effects turned off, and pressing it closes the tip.
		data.hover.canTriggerAutoscroll = false;
        data.hover.isGlowEffect = false;
        data.hover.isRotateEffect = false;
        data.hover.scaleHover = 1f;
        data.hover.scalePulse = 0f;

		txtBody = Get<TMPro.TextMeshProUGUI>(go, "tip/bkg/txtBody");
        txtTitle = Get<TMPro.TextMeshProUGUI>(go, "tip/bkg/txtTitle");

		activeTooltip = null;
    }

    public void Open(CmpTooltip tooltip, params object[] arguments)
    {
		// Refuses a repeat within tFade seconds of the last open, or while a tip is still open or
		// fading out.
		if (Time.time - timeOpenStart <= tFade || isOpen)
		{
			return;
		}
		activeTooltip = tooltip;
		tooltipParent = tooltip.transform.parent;
		// Looks up the copy by the tooltip's id and opens with no delay at the tooltip's own edge.
		Open(Data.tooltip[tooltip.id], tooltip.target, 0f, tooltip.eEdge, arguments);
    }

	public void Open(Transform tr, DTranslation copy, float delay = 0f, eEdge edge = UiModule_tooltip.eEdge.auto, params object[] arguments)
	{
		Open(copy, (RectTransform)tr, delay, edge, arguments);
	}

	public void Open(DTranslation copy, RectTransform rt, float delay = 0f, eEdge edge = UiModule_tooltip.eEdge.auto, params object[] arguments)
	{
		string body = copy.Vars(arguments);
		string[] split = body.Split('\n');

		string title = split[0];
		// The first line becomes the title and everything after the first newline becomes the
		// body, so "Dice\nRoll three" gives "Dice" and "Roll three". The copy must contain a
		// newline, otherwise Substring gets a start index past the end and throws.
		string inBody = body.Substring(split[0].Length + 1);

		if (Time.time - timeOpenStart <= tFade || isOpen)
		{
			return;
		}
		timeOpenStart = Time.time;

		txtTitle.text = title;
		txtBody.text = inBody;

		DOTween.Kill(lastTweenA);
		DOTween.Kill(lastTweenB);

		// Parks the tip five container heights up while the delay runs.
		tipContainer.transform.localPosition = Vector3.up * rtContainer.rect.height * 5f;

		UiManager.overlay.FadeScreen(true, tFade, delay);
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;

		delayedOpen = DOVirtual.DelayedCall(delay, ()=>
		{
			delayedOpen = null;
			{
				Vector2 vOffset = SetLayout(rt, edge);
				// The tip starts one container-plus-arrow size out along the direction SetLayout
				// returned, then slides to zero. For top, a 200-high container with a 40-high
				// arrow starts 240 up.
				tipContainer.transform.localPosition = new Vector3(vOffset.x * (rtContainer.rect.width + rtArrow.rect.width), vOffset.y * (rtContainer.rect.height + rtArrow.rect.height));

				lastTweenA = tipContainer.transform.DOLocalMove(Vector3.zero, Data.ani.tooltipOpen.duration).SetCurve(Data.ani.tooltipOpen);
			}

			target = rt;
			targetParent = rt.parent;
			if(sentinel == null)
			{
				sentinel = new GameObject("[tipTargetSentinel]").AddComponent<RectTransform>();
				tooltipSentinel = new GameObject("[tipSentinel]").AddComponent<RectTransform>();
			}

			if(target != null)
			{
				sentinel.SetParent(targetParent);
				// The sentinel copies the target's slot and local transform so Close can restore
				// it exactly.
				sentinel.SetSiblingIndex(target.GetSiblingIndex());
				sentinel.localPosition = target.localPosition;
				sentinel.localRotation = target.localRotation;
				sentinel.localScale = target.localScale;

				// Sibling index 0 puts the target first among this module's children.
				target.SetParent(go.transform);
				target.SetSiblingIndex(0);

				{
					// Layout groups and size fitters under the target are switched off while it
					// sits outside its parent; Close switches them back on.
					var tmp = target.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>();
					for(int i = 0; i < tmp.Length; i++)
					{
						tmp[i].enabled = false;
					}
				}

				{
					var tmp = target.GetComponentsInChildren<ContentSizeFitter>();
					for(int i = 0; i < tmp.Length; i++)
					{
						tmp[i].enabled = false;
					}
				}
			}

			if(activeTooltip != null)
			{
				tooltipSentinel.SetParent(tooltipParent);
				tooltipSentinel.SetSiblingIndex(activeTooltip.transform.GetSiblingIndex());
                tooltipSentinel.pivot = activeTooltip.GetComponent<RectTransform>().pivot;
                tooltipSentinel.localPosition = activeTooltip.transform.localPosition;
				tooltipSentinel.localRotation = activeTooltip.transform.localRotation;
				tooltipSentinel.localScale = activeTooltip.transform.localScale;

				activeTooltip.transform.SetParent(go.transform);
				activeTooltip.transform.SetSiblingIndex(0);
				// Leaves the tooltip one place before the tip container in sibling order.
				activeTooltip.transform.SetSiblingIndex(Mathf.Max(0, tipContainer.transform.GetSiblingIndex() - 1));
			}
		});


		Data.tracking.t_ToolTip.LogEvent("Help", "Click", "Tool Tip: " + (activeTooltip != null ? activeTooltip.id : title), null, null);
		if(activeTooltip != null)
		{
			Data.achievements.a_clickHelpTooltips.AddUniqueItem(activeTooltip.id, DAchievements.UniqueItemAchievementCondition.UseCountOfItems, false);
		}

		UiManager.current.hoverManager.EnableFreeze("tooltip");

		if(UiManager.current != null && UiManager.current.hoverManager != null)
		{
			UiManager.current.hoverManager.ClearFocus();
			// Hover focus moves to the tip's button.
			UiManager.current.hoverManager.SetFocus(tipContainer.GetComponent<Button>(), false);
		}

		txtBody.enabled = true;
		txtBody.gameObject.SetActive(true);
		txtTitle.enabled = true;

		Data.audio.sfx_UiTooltipAppear.Play();
    }

    public void SetTooltipClosedCallback(System.Action onClosed)
    {
        onTooltipClosed = onClosed;
    }

	public void Close()
    {
        if (!isOpen)
        {
            return;
        }

		timeCloseStart = Time.time;

		// Closing during the open delay cancels the pending layout and reparenting.
		if(delayedOpen != null && delayedOpen.IsActive())
		{
			delayedOpen.Kill();
			delayedOpen = null;
		}


		if(target != null)
		{
			// Puts the target back into its saved parent, slot and local transform, then parks the
			// sentinel under this module.
			target.SetParent(sentinel.parent);
			target.SetSiblingIndex(sentinel.GetSiblingIndex());
			target.localPosition = sentinel.localPosition;
			target.localRotation = sentinel.localRotation;
			target.localScale = sentinel.localScale;

			sentinel.SetParent(go.transform);

			{
				var tmp = target.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>();
				for(int i = 0; i < tmp.Length; i++)
				{
					tmp[i].enabled = true;
				}
			}

			{
				var tmp = target.GetComponentsInChildren<ContentSizeFitter>();
				for(int i = 0; i < tmp.Length; i++)
				{
					tmp[i].enabled = true;
				}
			}

			target = null;
			targetParent = null;
		}

		if(activeTooltip != null)
		{
			// The tooltip is moved back only if the delayed open had moved it; OnCloseToolTip is
			// called in either case.
			if(activeTooltip.transform.parent == go.transform)
			{
				activeTooltip.transform.SetParent(tooltipSentinel.parent);
				activeTooltip.transform.SetSiblingIndex(tooltipSentinel.GetSiblingIndex());
				activeTooltip.transform.localPosition = tooltipSentinel.localPosition;
				activeTooltip.transform.localRotation = tooltipSentinel.localRotation;
				activeTooltip.transform.localScale = tooltipSentinel.localScale;

				tooltipSentinel.SetParent(go.transform);
			}

			activeTooltip.OnCloseToolTip();
			activeTooltip = null;
			tooltipParent = null;
		}

		DOTween.Kill(lastTweenA);
        DOTween.Kill(lastTweenB);

		UiManager.overlay.FadeScreen(false, tFade, tFadeDelay);

        lastTweenA = tipContainer.transform.DOLocalMove(offsetPosTween, Data.ani.tooltipClose.duration).SetCurve(Data.ani.tooltipClose);
        // Only when the fade completes is the object deactivated and the tween fields cleared,
        // which is what lets isOpen become false.
        lastTweenB = DOTween.To(()=>canvasGroup.alpha, x => canvasGroup.alpha = x, 0f, tFadeDelay).OnComplete(()=>
        {
            canvasGroup.gameObject.SetActive(false);
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            lastTweenA = null;
            lastTweenB = null;

            if (onTooltipClosed != null)
            {
                // Cleared before the call, so the callback can register a new one without having
                // it wiped.
                var cached = onTooltipClosed;
                onTooltipClosed = null;
                cached();
            }
        });

		Data.audio.sfx_UiTooltipDisappear.Play();
    }

	public override void Update()
	{
		base.Update();

		if(isOpen && canvasGroup.gameObject.activeInHierarchy)
		{
			if(target != null)
			{
				// Keeps the moved target at its placeholder's world position, so it follows if the
				// original layout moves.
				target.position = sentinel.position;
			}

			if(activeTooltip != null && tooltipSentinel != null)
			{
				activeTooltip.transform.position = tooltipSentinel.position;
			}
		}
	}

	public bool isOpen
	{
		get
		{
			// A live open or close tween counts as open; otherwise the canvas object's active
			// state decides.
			bool check = (lastTweenA == null || !lastTweenA.IsActive()) && (lastTweenB == null || !lastTweenB.IsActive());

			if(!check)
				return true;
			
			return canvasGroup.gameObject.activeInHierarchy;
		}
	}

	public float timeOpen
	{
		get
		{
			return isOpen ? Time.time - timeOpenStart : 0f;
		}
	}

    private void OnTipPressed()
    {
        // Presses are ignored while the slide-in is playing.
        if (!lastTweenA.IsPlaying())
        {
            Close();
        }
    }

    private Vector2 SetLayout(RectTransform rt, UiModule_tooltip.eEdge edge)
    {
		// Corners are converted into the UiManager root's space, which is treated as centered on
		// the origin with size UiManager.width by UiManager.height.
		RectTransform rtInScreenSpace = (RectTransform)UiManager.instance.transform;

		float targetWidth = rt.rect.width;
		float targetHeight = rt.rect.height;

		Vector3[] corners = new Vector3[4];
		// GetLocalCorners returns bottom-left, top-left, top-right, bottom-right, and the padding
		// lines below index them in that order.
		rt.GetLocalCorners(corners);
		for(int i = 0; i < corners.Length; i++)
		{
			corners[i] = rtInScreenSpace.InverseTransformPoint(rt.TransformPoint(corners[i]));
		}

		Vector4 padding;
		padding = new Vector4();
		{
			// Padding is the free distance from each screen edge to the target: x is left, y top,
			// z right, w bottom. A width of 1920 with the left edge at -460 gives |-960 + 460| =
			// 500.
			padding.x = Mathf.Abs(-UiManager.width * 0.5f - corners[0].x);
			padding.y = Mathf.Abs(UiManager.height * 0.5f - corners[1].y);
			padding.z = Mathf.Abs(UiManager.width * 0.5f - corners[2].x);
			padding.w = Mathf.Abs(-UiManager.height * 0.5f - corners[3].y);
		}

		// The target's center, measured from the left and top screen edges, places the arrow along
		// the tip's edge.
		Vector2 vMid = new Vector2(padding.x + targetWidth * 0.5f, padding.y + targetHeight * 0.5f);

        float minSpacing = 75f;

		if(edge == eEdge.auto)
		{
			// auto picks the side with the most free space; ties go to left, then top, right and
			// bottom.
			float biggest = Mathf.Max(padding.x, Mathf.Max(padding.y, Mathf.Max(padding.w, padding.z)));
			if(padding.x == biggest)
			{
				edge = eEdge.left;
			}
			else if(padding.y == biggest)
			{
				edge = eEdge.top;
			}
			else if(padding.z == biggest)
			{
				edge = eEdge.right;
			}
			else if(padding.w == biggest)
			{
				edge = eEdge.bottom;
			}
		}
		else if(edge == eEdge.topOrBottom)
		{
			// Ties go to top here, and to left in leftOrRight.
			if(padding.y >= padding.w)
			{
				edge = eEdge.top;
			}
			else
			{
				edge = eEdge.bottom;
			}
		}
		else if(edge == eEdge.leftOrRight)
		{
			if(padding.x >= padding.z)
			{
				edge = eEdge.left;
			}
			else
			{
				edge = eEdge.right;
			}
		}

		switch(edge)
		{
            case eEdge.left:
                // Each side calls SetRect with the screen size less that side's padding, plus the
                // 75 minSpacing. It then turns the arrow, anchors it at a container corner and
                // offsets it by vMid along the edge. The returned vector is the slide-in direction
                // Open uses.
                rtContainer.SetRect(0f, 0f, -(Mathf.Abs(UiManager.width - padding.x) + minSpacing), 0f);
                rtArrow.localEulerAngles = new Vector3(0f, 0f, 180f);
                rtArrow.anchorMin = Vector2.one;
                rtArrow.anchorMax = Vector2.one;
                rtArrow.anchoredPosition = new Vector2(-1f, -vMid.y);
                return -Vector2.right;

            case eEdge.top:
                rtContainer.SetRect(0f, 0f, 0f, -(Mathf.Abs(UiManager.height - padding.y) + minSpacing));
                rtArrow.localEulerAngles = new Vector3(0f, 0f, 90f);
                rtArrow.anchorMin = Vector2.zero;
                rtArrow.anchorMax = Vector2.zero;
                rtArrow.anchoredPosition = new Vector2(vMid.x, 1f);
                return Vector2.up;

            case eEdge.right:
                rtContainer.SetRect(Mathf.Abs(UiManager.width - padding.z) + minSpacing, 0f, 0f, 0f);
                rtArrow.localEulerAngles = new Vector3(0f, 0f, 0f);
                rtArrow.anchorMin = Vector2.up;
                rtArrow.anchorMax = Vector2.up;
                rtArrow.anchoredPosition = new Vector2(1f, -vMid.y);
                return Vector2.right;

            case eEdge.bottom:
                rtContainer.SetRect(0f, -(Mathf.Abs(UiManager.height - padding.w) + minSpacing), 0f, 0f);
                rtArrow.localEulerAngles = new Vector3(0f, 0f, 270f);
                rtArrow.anchorMin = Vector2.up;
                rtArrow.anchorMax = Vector2.up;
                rtArrow.anchoredPosition = new Vector2(vMid.x, -1f);
                return -Vector2.up;

			case eEdge.centerFromTop:
				// The center variants use half the screen height instead of the target's padding.
				rtContainer.SetRect(0f, 0f, 0f, -(Mathf.Abs(UiManager.height * 0.5f) + minSpacing));
				rtArrow.localEulerAngles = new Vector3(0f, 0f, 90f);
				rtArrow.anchorMin = Vector2.zero;
				rtArrow.anchorMax = Vector2.zero;
				rtArrow.anchoredPosition = new Vector2(vMid.x, 1f);
				return Vector2.up;

			case eEdge.centerFromBottom:
				rtContainer.SetRect(0f, -(Mathf.Abs(UiManager.height * 0.5f) + minSpacing), 0f, 0f);
				rtArrow.localEulerAngles = new Vector3(0f, 0f, 270f);
				rtArrow.anchorMin = Vector2.up;
				rtArrow.anchorMax = Vector2.up;
				rtArrow.anchoredPosition = new Vector2(vMid.x, -1f);
				return -Vector2.up;
		}

		return Vector2.zero;
    }
}
