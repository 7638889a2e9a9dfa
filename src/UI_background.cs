/*
 * Full-screen background. Init finds the background image and the glow, and Update turns the glow
 * each frame by rotationSpeed. The other methods let callers show or hide the glow, run a pop-in
 * that fades the glow in while speeding up its spin, and set or tween the background color.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class Ui_background : Ui
{
    private RawImage bgImage = null;
    private Tween bgColorTween = null;

    private CanvasGroup glow = null;
    private Transform glowTransform = null;
    private float rotationSpeed = -0.125f;

    public Ui_background() : base(eState.background, false, false)
    {

    }
    public override void Init()
    {
        base.Init();

        UiManager.uiScaleChanged += UIScaleChanged;
        bgImage = Get<RawImage>("bkg");
        glow = Get<CanvasGroup>("mask/glow");
        glowTransform = Get<Transform>("mask/glow");
    }
    protected override void Update()
    {
        base.Update();
        // The turn is a fixed angle per frame and is not scaled by frame time.
        glowTransform.Rotate(Vector3.forward, rotationSpeed);
    }

    public void ToggleGlow(bool value)
    {
        UiManager.SetUiGameObjectActive(glow.gameObject, value);
    }

    void UIScaleChanged()
    {

    }

    public void AnimatePopin()
    {
        rotationSpeed = 0f;
        // The tween drives x from 0 to 1, and the setter maps it to a speed of -0.125 - 0.5x. The
        // spin therefore moves between -0.125 and -0.625 per frame, shaped by the "rotation"
        // curve.
        DOTween.To(() => { return rotationSpeed; }, x => rotationSpeed = -0.125f - 0.5f * x, 1, Data.ani.backgroundPopin.duration).SetCurve(Data.ani.backgroundPopin, "rotation", 0f, false);

        ToggleGlow(true);
        glow.alpha = 0;
        glow.DOFade(1, Data.ani.backgroundPopin.duration).SetCurve(Data.ani.backgroundPopin, "alpha", 0f, false);
    }

    public void SetBgColor(Color c, float duration = 0)
    {
        // Any running color tween is killed first so it cannot overwrite the new color.
        if (bgColorTween != null) bgColorTween.Kill();

        // A duration of 0 applies the color at once with no tween.
        if (duration == 0)
        {
            bgImage.color = c;
        }
        else
        {
            bgColorTween = bgImage.DOColor(c, duration);
        }
    }
}
