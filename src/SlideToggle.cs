/*
 * Draws a toggle as a knob that slides between the left and right inner edges, with an optional
 * fill bar that grows to full width when on and shrinks and hides when off. OnEnable rewires
 * anchors so positions are measured from the centre. SliderValueChanged animates to the current
 * value on every change. Dragging bypasses those tweens until release sets isOn from the half the
 * knob ends in.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class SlideToggle : HoverToggle, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    Tween tSlide, tFill;
    [SerializeField] UnityEngine.UI.Graphic fillGraphic;
    [SerializeField] float xOffset = 5f;
    Vector2 initialAnchor;
    RectTransform rectTransform;
    bool isDragging;
    float normDragOffset;

    protected override void Awake()
    {
        base.Awake();

        if (targetGraphic != null)
        {
            initialAnchor = targetGraphic.rectTransform.anchoredPosition;
        }

        // No colour or sprite transition, since targetGraphic serves as the moving knob.
        transition = Transition.None;
        onValueChanged.AddListener(SliderValueChanged);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        if (IsInteractable())
        {
            Data.audio.sfx_UiSliderClick.Play();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (targetGraphic != null)
        {
            targetGraphic.rectTransform.SetAnchors(0.5f, 0.5f, 0.5f, 0.5f);
            targetGraphic.rectTransform.pivot = new Vector2(0.5f, targetGraphic.rectTransform.pivot.y);
        }
        if (fillGraphic != null)
        {
            // The fill stretches across the width with a left pivot, so anchorMax.x is the
            // fraction of the width it covers.
            fillGraphic.rectTransform.SetAnchors(0f, fillGraphic.rectTransform.anchorMin.y, 1f, fillGraphic.rectTransform.anchorMax.y);
            fillGraphic.rectTransform.pivot = new Vector2(0f, fillGraphic.rectTransform.pivot.y);
        }

        SliderValueChanged(isOn);
    }

    void SliderValueChanged(bool on)
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        // Value changes during a drag leave the knob under the pointer.
        if (isDragging)
            return;
        if (targetGraphic == null)
        {
            return;
        }
        // Running tweens are killed so a quick re-toggle does not leave two tweens moving the same
        // knob.
        if (tSlide != null)
        {
            tSlide.Kill();
        }
        if (tFill != null)
        {
            tFill.Kill();
        }
        if (on)
        {
            // Example: a toggle 100 wide with a knob 30 wide and xOffset 5 gives x = 50 - 15 - 5 =
            // 30 when on and -30 when off.
            tSlide = targetGraphic.rectTransform.DOAnchorPos(new Vector2(rectTransform.rect.width * 0.5f - targetGraphic.rectTransform.rect.width * 0.5f - xOffset, targetGraphic.rectTransform.anchoredPosition.y), 0.125f, false);
        }
        else
        {
            tSlide = targetGraphic.rectTransform.DOAnchorPos(new Vector2(-rectTransform.rect.width * 0.5f + targetGraphic.rectTransform.rect.width * 0.5f + xOffset, targetGraphic.rectTransform.anchoredPosition.y), 0.125f, false);
        }
        if (fillGraphic != null)
        {
            if (on)
            {
                fillGraphic.enabled = true;
                tFill = DOTween.To(()=> fillGraphic.rectTransform.anchorMax, x=> fillGraphic.rectTransform.anchorMax = x, new Vector2(1f, fillGraphic.rectTransform.anchorMax.y), 0.125f);
            }
            else
            {
                // Off shrinks the fill to 35% of the width over 0.125 s, then hides it.
                tFill = DOTween.To(() => fillGraphic.rectTransform.anchorMax, x => fillGraphic.rectTransform.anchorMax = x, new Vector2(0.35f, fillGraphic.rectTransform.anchorMax.y), 0.125f).OnComplete(() =>
                {
                    fillGraphic.enabled = false;
                });
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!IsInteractable())
        {
            return;
        }
        if (tSlide != null)
        {
            tSlide.Kill();
        }
        if (tFill != null)
        {
            tFill.Kill();
        }
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isDragging)
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            Vector2 mPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, Camera.main, out mPos);
            // Pointer x is measured from the left edge as 0..1, e.g. width 100, pivot 0.5 and
            // local x 20 give (50 + 20) / 100 = 0.7.
            normDragOffset = Mathf.Clamp01((rectTransform.rect.width * rectTransform.pivot.x + mPos.x) / rectTransform.rect.width);
            // With width 100, knob 30 and xOffset 5, n = 0.7 puts the knob at 100 * 0.2 - (15 -
            // 10) * 0.4 = 18.
            targetGraphic.rectTransform.anchoredPosition =
                new Vector2(rectTransform.rect.width * (normDragOffset - 0.5f) - ((targetGraphic.rectTransform.rect.width * 0.5f - xOffset * 2) * ((normDragOffset * 2 - 1))), targetGraphic.rectTransform.anchoredPosition.y);
            if (fillGraphic != null)
            {
                fillGraphic.enabled = true;
                // The fill never drops below the 0.35 width used for the off state.
                fillGraphic.rectTransform.anchorMax = new Vector2(Mathf.Max(normDragOffset, 0.35f), fillGraphic.rectTransform.anchorMax.y);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isDragging)
        {
            isDragging = false;
            isOn = normDragOffset >= 0.5f;
            // Called directly because Toggle only raises onValueChanged when isOn actually
            // changes, and the knob must snap into place either way.
            SliderValueChanged(isOn);
            Data.audio.sfx_UiToggleSwitch.Play();
        }
    }
}
