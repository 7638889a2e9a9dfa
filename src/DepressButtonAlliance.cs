/*
 * A four-state alliance button (Default, Requested, Accepted, Blocked), each state shown by its
 * own child object. A press in Default moves to Requested, a press in Accepted replays the
 * Accepted depress, and presses in Requested or Blocked are ignored. SetState lets other code
 * force a state, choosing a depressed or lifted slide to match. The visible graphic is swapped
 * only when a slide tween completes, and every new slide first kills the previous tween with
 * completion, so a pending swap still happens before the next begins.
 */
using DG.Tweening;
using UnityEngine;

public class DepressButtonAlliance : HoverButton
{
    public enum eAllianceButtonState
    {
        Default = 0,
        Requested = 1,
        Accepted = 2,
        Blocked = 3
    }

    public eAllianceButtonState buttonState = eAllianceButtonState.Default;

    public GameObject defaultGraphic;
    public GameObject requestedGraphic;
    public GameObject acceptedGraphic;
    public GameObject blockedGraphic;
    /// <summary>
    /// Indexed by the integer value of eAllianceButtonState, so slot order must match the enum
    /// values 0 to 3.
    /// </summary>
    protected GameObject[] buttonStates;
    protected Tween t;
    protected Vector2 initialAnchor;

    protected override void Awake()
    {
        base.Awake();
        if (targetGraphic != null)
        {
            initialAnchor = targetGraphic.rectTransform.anchoredPosition;
        }

        buttonStates = new GameObject[4];
        buttonStates[0] = defaultGraphic;
        buttonStates[1] = requestedGraphic;
        buttonStates[2] = acceptedGraphic;
        buttonStates[3] = blockedGraphic;
    }

    /// <summary>
    /// Tints the Default and Accepted backgrounds, icons and text outlines with the player's
    /// colour; Requested and Blocked graphics keep their own colours.
    /// </summary>
    public void SetupPlayer(Player player)
    {
        Config.SetSpriteColor(BaseCore.Get<UnityEngine.UI.Image>(gameObject, "button/Default"), player.idxColor);
        Config.SetSpriteColor(BaseCore.Get<UnityEngine.UI.Image>(gameObject, "button/Accepted"), player.idxColor);
        Config.SetSpriteColor(BaseCore.Get<UnityEngine.UI.Image>(gameObject, "button/Default/icon"), player.idxColor);
        Config.SetSpriteColor(BaseCore.Get<UnityEngine.UI.Image>(gameObject, "button/Accepted/icon"), player.idxColor);

        BaseCore.Get<TMPro.TextMeshProUGUI>(gameObject, "button/Default/Text").outlineColor = UiColors.GetFontOutlineColor(player.idxColor);
        BaseCore.Get<TMPro.TextMeshProUGUI>(gameObject, "button/Accepted/Text").outlineColor = UiColors.GetFontOutlineColor(player.idxColor);
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // These states ignore presses before base handling runs, so no hover or click events fire
        // for them.
        if (buttonState == eAllianceButtonState.Requested || buttonState == eAllianceButtonState.Blocked)
            return;

        base.OnPointerDown(eventData);

        if (buttonState == eAllianceButtonState.Default)
        {
            buttonState = eAllianceButtonState.Requested;
            Depress((int)eAllianceButtonState.Requested);
        }
        else
        {
            // Accepted stays Accepted; the button only depresses and re-shows the Accepted
            // graphic.
            Depress((int)eAllianceButtonState.Accepted);
        }
    }

    /// <summary>
    /// Sets the state at once but the graphic swap waits for the slide; Default and Accepted lift
    /// back to rest, Requested and Blocked stay pressed.
    /// </summary>
    public void SetState(eAllianceButtonState newState)
    {
        buttonState = newState;

        if (buttonState == eAllianceButtonState.Default)
        {
            Lift((int)eAllianceButtonState.Default);
        }
        else if (buttonState == eAllianceButtonState.Requested)
        {
            Depress((int)eAllianceButtonState.Requested);
        }
        else if (buttonState == eAllianceButtonState.Accepted)
        {
            Lift(((int)eAllianceButtonState.Accepted));
        }
        else if (buttonState == eAllianceButtonState.Blocked)
        {
            Depress((int)eAllianceButtonState.Blocked);
        }
    }

    /// <summary>
    /// With the default target of -1 no index matches, so every state graphic is hidden when the
    /// slide ends.
    /// </summary>
    public void Depress(int target = -1)
    {
        if (targetGraphic == null) { return; }
        // Completing the old tween first fires its OnComplete, applying any graphic swap it was
        // waiting to make.
        if (t != null) { t.Kill(true); }
        // Jumps back to rest so every depress replays the full slide down to zero.
        targetGraphic.rectTransform.anchoredPosition = initialAnchor;
        t = targetGraphic.rectTransform.DOAnchorPos(Vector2.zero, .125f, true).OnComplete(() =>
        {
            for (int i = 0; i < 4; i++)
            {
                buttonStates[i].SetActive(i == target);
            }
        });
    }

    public void Lift(int target = -1)
    {
        if (t != null) { t.Kill(true); }
        // Unlike Depress, this starts from the current position instead of jumping to rest first.
        t = targetGraphic.rectTransform.DOAnchorPos(initialAnchor, .125f, true).OnComplete(() =>
        {
            for (int i = 0; i < 4; i++)
            {
                buttonStates[i].SetActive(i == target);
            }
        });
    }

    /// <summary>
    /// SetState starts a lift tween toward the rest position; the position is also set directly so
    /// the button is at rest immediately.
    /// </summary>
    public void Reset()
    {
        if (t != null) { t.Kill(true); }
        SetState(eAllianceButtonState.Default);
        targetGraphic.rectTransform.anchoredPosition = initialAnchor;
    }
}
