/*
 * Age-gate screen. Init wires up the age scroller, the OK button and a direction callback for
 * navigation. Enter hides the back and next buttons, sets a default age, logs the screen view with
 * the user's ID and premium flag, and gives hover focus to the scroller handle. Each scroller
 * change is copied into Settings.age, and OK moves on to profile creation unless an age of zero is
 * seen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Ui_age : Ui
{
    NumberScroller sliderAge = null;
    Button btnContinue = null;
    HoverToggle toggleTerms = null;
    HoverToggle togglePolicy = null;

    public Ui_age() : base(eState.age, false, false)
    {

    }
    public override void Init()
    {
        base.Init();

        sliderAge = Get<NumberScroller>("ageScroller");
        sliderAge.onValueChanged.AddListener(AgeUpdated);
        Get<DepressButton>("btnOk").onClick.AddListener(OnClickOk);

        Get<AutoSelectOther>("AutoSelect").ProcessDirectionCallback += AutoSelectAge;
    }
    public override void Enter()
    {
        base.Enter();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);

        // Coming back from the help center keeps the age already picked. Any other arrival resets
        // the scroller to 6 and stores that value in Settings.age directly.
        if (UiManager.last != eState.helpCenter)
        {
            sliderAge.SelectedValue = 6;
            Settings.age = sliderAge.SelectedValue;
        }

        Data.tracking.t_Age_Gate.LogScreen(
            new Dimension[] {
                Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
            });
        
        hoverManager.SetFocus(Get<HoverNumberScroller>("ageScroller/iconHandle"));
    }

    public void AgeUpdated(float value)
    {
        // The cast truncates, so a value of 6.7 stores 6.
        Settings.age = (int)value;
    }

    private void OnClickOk()
    {
        // Both the stored user age and the scroller value are checked. If either is 0, the error
        // popup opens and the user stays on this screen.
        if (RiskUser.Age == 0 || sliderAge.SelectedValue == 0)
        {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_ageNotEntered);
            return;
        }

        UiManager.Goto(eState.createProfile, true);
    }
    public override void AndroidBackButton()
    {
        QuitApp();
    }

    /// <summary>
    /// Down goes to the terms toggle. Left, Up and Right use the selector's own lookup, and any
    /// other direction selects nothing.
    /// </summary>
    Selectable AutoSelectAge(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch(direction)
        {
            case MoveDirection.Down:
                return toggleTerms;
            case MoveDirection.Left:
            case MoveDirection.Up:
            case MoveDirection.Right:
                return autoSelector.FindInDirection(direction);
            default:
                return null;
        }
    }
}
