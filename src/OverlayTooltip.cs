using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

/// <summary>
/// Shows one help tip at a time. The tip slides in from the side facing away from the nearest
/// screen edge, and the highlighted target is lifted above the fade.
/// </summary>
public class OverlayTooltip : BaseModule
{
	public enum eEdge {auto, top, left, bottom, right, centerFromTop, centerFromBottom, topOrBottom, leftOrRight};

	const float tFade = 0.5f;
	const float tFadeDelay = 0.25f;
	
	CanvasGroup canvasGroup;
	GameObject tipContainer;
	RectTransform rtContainer;
	RectTransform rtArrow;
	TextMeshProUGUI txtBody;
	TextMeshProUGUI txtTitle;
	Tweener lastTweenA;
	Tweener lastTweenB;
	Tween delayedOpen;
	float timeOpenStart;
	float timeCloseStart;
	
	// The currently open tip and its "closed" default parent. Used for resetting heirarchy ordering prior to close of the module.
	RectTransform target;
	Transform targetParent;
	RectTransform sentinel;

	Tooltip activeTooltip = null;
	Transform tooltipParent;
	RectTransform tooltipSentinel = null;
	System.Action onTooltipClosed;

	Vector3 offsetPosTween = Vector3.zero;

	public override void Init()
	{
		canvasGroup = go.GetComponent<CanvasGroup> ();
		canvasGroup.alpha = 0;
		rtContainer = Get<RectTransform> (go, "tip/bkg");
		rtArrow = Get<RectTransform> (go, "tip/bkg/arrow");
		tipContainer = Get<Transform> (go, "tip").gameObject;
		HoverButton btn = tipContainer.GetComponent<HoverButton>();
		btn.onClick.AddListener (OnTipPressed);
		btn.hover.canTriggerAutoscroll = false;
		btn.hover.isGlowEffect = false;
		btn.hover.isRotateEffect = false;
		btn.hover.scaleHover = 1f;
		btn.hover.scalePulse = 0f;

		txtBody = Get<TextMeshProUGUI> (go, "tip/bkg/txtBody");
		txtTitle = Get<TextMeshProUGUI> (go, "tip/bkg/txtTitle");

		activeTooltip = null;
	}

	public void Open(Tooltip tooltip, params object[] arguments)
	{
		if (Time.time - timeOpenStart <= tFade || isOpen) return;
		activeTooltip = tooltip;
		tooltipParent = tooltip.transform.parent;
		Open(Data.tooltip[tooltip.id], tooltip.target, 0, tooltip.eEdge, arguments);
	}

	// parent: The object requesting this tooltip, we can use that to activate/deactivate the tooltips parent heirarchy
	public void Open(Transform tr, DTranslation copy, float delay = 0, eEdge edge = eEdge.auto, params object[] arguments)
	{
		Open (copy, tr as RectTransform, delay, edge, arguments);
	}

	public void Open(DTranslation copy, RectTransform rt, float delay = 0, eEdge edge = eEdge.auto, params object[] arguments)
	{
		// The translated copy must hold at least one newline. The first line is the title and the
		// rest is the body. With no newline, Substring runs past the end and throws.
		string copyString = copy.Vars (arguments);
		string[] copyStrings = copyString.Split ('\n');
		string titleString = copyStrings [0];
		string bodyString = copyString.Substring (copyStrings [0].Length + 1);

		// Ignores a second open within tFade of the last one, or while still open or closing. Note
		// that the copy is formatted before this guard.
		if (Time.time - timeOpenStart <= tFade || isOpen) return;
		timeOpenStart = Time.time;

		txtTitle.text = titleString;
		txtBody.text = bodyString;

		DOTween.Kill (lastTweenA);
		DOTween.Kill (lastTweenB);

		// Parks the tip well above the view so it stays unseen during the delay, before SetLayout
		// picks its real start side.
		tipContainer.transform.localPosition = Vector3.up * (rtContainer.rect.height * 5);
		UIManager.overlay.FadeScreen(true, tFade, delay);
		canvasGroup.gameObject.SetActive(true);
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
		canvasGroup.alpha = 1;

		// delay autoscroll and tooltip open until everything is set
		delayedOpen = DOVirtual.DelayedCall (delay, () =>  {
			delayedOpen = null;
			Vector2 dir = SetLayout(rt, edge);

			// Start offset is one full container plus arrow size along the chosen direction. It
			// then tweens back to zero, so the tip slides in toward its target.
			tipContainer.transform.localPosition = new Vector3 (dir.x * (rtContainer.rect.width + rtArrow.rect.width), dir.y * (rtContainer.rect.height + rtArrow.rect.height));
			lastTweenA = tipContainer.transform.DOLocalMove (Vector3.zero,
				Data.ani.tooltipOpen.duration).SetCurve (Data.ani.tooltipOpen, "move");

			// Reassign the current tooltip target (from closed, to open).
			target = rt;
			targetParent = rt.parent;

			// Initialize the sentinel object at this position
			if (sentinel == null) {
				// Sentinels are created once and reused for every later open. Close parks them
				// under this module.
				sentinel = new GameObject ("[tipTargetSentinel]").AddComponent<RectTransform>();
				tooltipSentinel = new GameObject ("[tipSentinel]").AddComponent<RectTransform>();
			}

			// Reparent right away to force camera render which autoscrolls
			if (target != null) {
				sentinel.SetParent (targetParent);
				// The sentinel takes the target's slot and transform so Close can put the target
				// back exactly, and Update can track scrolling through it.
				sentinel.SetSiblingIndex (target.GetSiblingIndex ());
				sentinel.localPosition = target.localPosition;
				sentinel.localRotation = target.localRotation;
				sentinel.localScale = target.localScale;
				// Moving the target under the overlay draws it above the faded screen. Index 0
				// keeps it behind the tip.
				target.SetParent (go.transform);
				target.SetSiblingIndex(0);

				// disable all layout groups until tooltip is closed, otherwise forces navigation
				var layouts = target.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>();
				foreach (HorizontalOrVerticalLayoutGroup layout in layouts)
				{
					// These are re-enabled in Close. Leaving them on would let the layout
					// reposition the borrowed target.
					layout.enabled = false;
				}
				var fitters = target.GetComponentsInChildren<ContentSizeFitter>();
				foreach (ContentSizeFitter fitter in fitters)
				{
					fitter.enabled = false;
				}
			}

			// Initialize the sentinel object at this position for the tooltip
			if (activeTooltip != null) {
				tooltipSentinel.SetParent (tooltipParent);
				tooltipSentinel.SetSiblingIndex (activeTooltip.transform.GetSiblingIndex ());
				tooltipSentinel.pivot = activeTooltip.GetComponent<RectTransform> ().pivot;
				tooltipSentinel.localPosition = activeTooltip.transform.localPosition;
				tooltipSentinel.localRotation = activeTooltip.transform.localRotation;
				tooltipSentinel.localScale = activeTooltip.transform.localScale;
				activeTooltip.transform.SetParent (go.transform);
				activeTooltip.transform.SetSiblingIndex(0);
				// Puts the Tooltip object just below the tip container, so it draws behind the tip
				// but above the target.
				activeTooltip.transform.SetSiblingIndex (Mathf.Max(0, tipContainer.transform.GetSiblingIndex () - 1));
			}
		});

		Data.tracking.t_ToolTip.LogEvent("Help", "Click", "Tool Tip: " +  (activeTooltip != null ? activeTooltip.id : titleString), null, null);
		
		if (activeTooltip != null)
			Data.achievements.a_clickHelpTooltips.AddUniqueItem(activeTooltip.id, DAchievements.UniqueItemAchievementCondition.UseCountOfItems, false);

		// fake a move to this button because pointer enters seem to be blocked, or localpositions aren't updating immediately, something.
		UIManager.current.hoverManager.EnableFreeze("tooltip");
		// The freeze call above runs before this null check, so a missing UIManager.current throws
		// there first.
		if (UIManager.current != null && UIManager.current.hoverManager != null) {
			UIManager.current.hoverManager.ClearFocus ();
			UIManager.current.hoverManager.SetFocus(tipContainer.GetComponent<Button>());
		}

		txtBody.enabled = true;
		txtBody.gameObject.SetActive (true);
		txtTitle.enabled = true;

		Data.audio.sfx_UiTooltipAppear.Play();
	}

	/// Can be used for reject callbacks, like when a permission prompt is triggered
	public void SetTooltipClosedCallback(System.Action onClosed)
	{
		this.onTooltipClosed = onClosed;
	}

	public void Close()
	{
		// Restore order matters: the target is reparented before the sentinel moves away, because
		// the sentinel's parent is where it returns to.
		if (!isOpen) return;

		timeCloseStart = Time.time;
		if (delayedOpen != null) {
			delayedOpen.Kill ();
			delayedOpen = null;
		}
	
		// Reset the target we originally modifed so its not affected if our tooltip gets destroyed while its active
		if (target != null) {
			target.SetParent (sentinel.parent);
			target.SetSiblingIndex (sentinel.GetSiblingIndex ());
			target.localPosition = sentinel.localPosition;
			target.localRotation = sentinel.localRotation;
			target.localScale = sentinel.localScale;
			sentinel.SetParent (go.transform);

			var layouts = target.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>();
			foreach (HorizontalOrVerticalLayoutGroup layout in layouts)
			{
				layout.enabled = true;
			}
			var fitters = target.GetComponentsInChildren<ContentSizeFitter>();
			foreach (ContentSizeFitter fitter in fitters)
			{
				fitter.enabled = true;
			}

			target = null;
			targetParent = null;
		}

		// Reset the tooltip we originally modifed so its not affected if our tooltip gets destroyed while its active
		if (activeTooltip != null) {
			if (activeTooltip.transform.parent == go.transform) {
				activeTooltip.transform.SetParent (tooltipSentinel.parent);
				activeTooltip.transform.SetSiblingIndex (tooltipSentinel.GetSiblingIndex ());
				activeTooltip.transform.localPosition = tooltipSentinel.localPosition;
				activeTooltip.transform.localRotation = tooltipSentinel.localRotation;
				activeTooltip.transform.localScale = tooltipSentinel.localScale;
				tooltipSentinel.SetParent (go.transform);
			}

			// The tooltip is notified only after it is back in its own hierarchy.
			activeTooltip.OnCloseToolTip ();
			activeTooltip = null;
			tooltipParent = null;
		}

		DOTween.Kill (lastTweenA);
		DOTween.Kill (lastTweenB);

		UIManager.overlay.FadeScreen(false, tFade, tFadeDelay);

		lastTweenA = tipContainer.transform.DOLocalMove (offsetPosTween,
			Data.ani.tooltipClose.duration).SetCurve (Data.ani.tooltipClose, "move");
		lastTweenB = DOTween.To(()=> canvasGroup.alpha, x=> canvasGroup.alpha = x, 0, tFadeDelay)
			.OnComplete (() => 
				{
					canvasGroup.gameObject.SetActive(false);
					canvasGroup.interactable = false;
					canvasGroup.blocksRaycasts = false;

					lastTweenA = null;
					lastTweenB = null;

                    if (onTooltipClosed != null)
                    {
                        // Clearing the callback before invoking it means it runs once, and a
                        // callback that opens another tip can register a new one.
                        System.Action callback = onTooltipClosed;
                        onTooltipClosed = null;

                        callback();
                    }	
				});

		Data.audio.sfx_UiTooltipDisappear.Play();
	}

	public override void Update()
	{
		base.Update ();

		if (isOpen && canvasGroup.gameObject.activeInHierarchy)
		{
			// Just have the sentiel follow any movements, like an autoscroll
			if (target != null) {
				// The sentinel stays in the original scroll hierarchy, so copying its world
				// position makes the lifted target follow any scrolling.
				target.position = sentinel.position;
			}

			// Just have the sentiel follow any movements, like an autoscroll
			if (activeTooltip != null && tooltipSentinel != null) {
				activeTooltip.transform.position = tooltipSentinel.position;
			}
		}
	}

	/// 
	/// PUBLIC 
	/// 

	// When one tween kills another, only one will be active for a moment.
	public bool isOpen
	{
		get {
			// When both tweens have finished, the open state follows the object's active flag.
			// While either tween runs, the tip counts as open, including during the close fade.
			bool anyNull = (lastTweenA == null || !lastTweenA.IsActive()) && (lastTweenB == null || !lastTweenB.IsActive());
			return anyNull ? canvasGroup.gameObject.activeInHierarchy : true;
		}
	}

	public float timeOpen
	{
		get {
			return isOpen ? Time.time - timeOpenStart : 0;
		}
	}

	/// 
	/// CALLBACKS 
	/// 

	void OnTipPressed()
	{
		// Presses are ignored while the slide tween plays. Pressing before any open has run would
		// make lastTweenA null here.
		if (!lastTweenA.IsPlaying ()) {
			Close ();
		}
	}

	/// 
	/// PRIVATE 
	/// 

	Vector2 SetLayout(RectTransform rt, eEdge edge)
	{
		int i;

		// Get bounds of the rt as if it were on the top level canvas
		RectTransform canvasRT = UIManager.instance.transform as RectTransform;
		float tWidth = rt.rect.width;
		float tHeight = rt.rect.height;
		Vector3[] bounds = new Vector3[4];
		rt.GetLocalCorners (bounds);
		for (i = 0; i < bounds.Length; i++) {
			// Converts the corners into the root canvas space, so the distances below compare
			// against screen edges. The order is bottom-left, top-left, top-right, bottom-right.
			bounds[i] = canvasRT.InverseTransformPoint (rt.TransformPoint (bounds[i]));
		}

		// Get distances from edges we want to test
		Vector4 dist;
		dist = new Vector4 ();
		// Each component is the gap from the target to one screen edge: x is left, y is top, z is
		// right, w is bottom.
		dist.x = Mathf.Abs (-UIManager.width / 2 - bounds [0].x);
		dist.y = Mathf.Abs (UIManager.height / 2 - bounds [1].y);
		dist.z = Mathf.Abs (UIManager.width / 2 - bounds [2].x);
		dist.w = Mathf.Abs (-UIManager.height / 2 - bounds [3].y);

		// calculate the arrow position based upon these bounds, arrow anchors to side of body, tail is at the topleft of rt
		Vector2 offset = new Vector2 (dist.x + tWidth / 2, dist.y + tHeight / 2);

		// Tooltip container, padded for each orientation
		float padding = 75f;

		if (edge == eEdge.auto) {
			// Auto picks the side with the most free space. On ties the order is left, top, right,
			// bottom.
			float valHigh = Mathf.Max (dist.x, Mathf.Max (dist.y, Mathf.Max (dist.w, dist.z)));
			if (dist.x == valHigh) {
				edge = eEdge.left;
			} else if (dist.y == valHigh) {
				edge = eEdge.top;
			} else if (dist.z == valHigh) {
				edge = eEdge.right;
			} else if (dist.w == valHigh) {
				edge = eEdge.bottom;
			}
		} else if (edge == eEdge.topOrBottom) {
			// Chooses top when the top gap is at least the bottom gap. Otherwise it falls back to
			// bottom.
			if (dist.y >= dist.w) {
				edge = eEdge.top;
			} else {
				edge = eEdge.bottom;
			}
		} else if (edge == eEdge.leftOrRight) {
			if (dist.x >= dist.z) {
				edge = eEdge.left;
			} else {
				edge = eEdge.right;
			}
		}

		switch (edge) {
		case eEdge.left:
			// Shrinks the container from the opposite side so it fills the free space beyond the
			// target, minus the padding.
			rtContainer.SetRect (0, 0, -Mathf.Abs (UIManager.width - dist.x) - padding, 0);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 180);
			rtArrow.anchorMin = Vector2.one;
			rtArrow.anchorMax = Vector2.one;
			rtArrow.anchoredPosition = new Vector2(-1, -offset.y);
			return -Vector2.right;
		
		case eEdge.top:
			rtContainer.SetRect (0, 0, 0, -Mathf.Abs (UIManager.height - dist.y) - padding);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 90);
			rtArrow.anchorMin = Vector2.zero;
			rtArrow.anchorMax = Vector2.zero;
			rtArrow.anchoredPosition = new Vector2(offset.x, 1);
			return Vector2.up;

		case eEdge.right:
			rtContainer.SetRect (Mathf.Abs (UIManager.width - dist.z) + padding, 0, 0, 0);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 0);
			rtArrow.anchorMin = Vector2.up;
			rtArrow.anchorMax = Vector2.up;
			rtArrow.anchoredPosition = new Vector2(1, -offset.y);
			return Vector2.right;

		case eEdge.bottom:
			rtContainer.SetRect (0, -Mathf.Abs (UIManager.height - dist.w) - padding, 0, 0);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 270);
			rtArrow.anchorMin = Vector2.up;
			rtArrow.anchorMax = Vector2.up;
			rtArrow.anchoredPosition = new Vector2(offset.x, -1);
			return -Vector2.up;
		
		case eEdge.centerFromTop:
			rtContainer.SetRect (0, 0, 0, -Mathf.Abs (UIManager.height * 0.5f) - padding);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 90);
			rtArrow.anchorMin = Vector2.zero;
			rtArrow.anchorMax = Vector2.zero;
			rtArrow.anchoredPosition = new Vector2(offset.x, 1);
			return Vector2.up;

		case eEdge.centerFromBottom:
			rtContainer.SetRect (0, -Mathf.Abs (UIManager.height * 0.5f) - padding, 0, 0);
			rtArrow.localEulerAngles = new Vector3 (0, 0, 270);
			rtArrow.anchorMin = Vector2.up;
			rtArrow.anchorMax = Vector2.up;
			rtArrow.anchoredPosition = new Vector2(offset.x, -1);
			return -Vector2.up;
		}
		// Reached only for an edge with no case; the tip then opens in place without sliding.
		return Vector2.zero;
	}
}
