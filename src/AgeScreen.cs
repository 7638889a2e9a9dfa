/*
 * Age gate screen. On entry it resets the age scroller and Settings.age to 6, unless the player is
 * coming back from the help center. It then logs the screen with user ID and premium dimensions
 * and focuses the scroller handle. Each scroller change is written to Settings.age. OK either
 * shows an error popup or moves on to profile creation, and the Android back button quits the app.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AgeScreen : BaseScreen
{
	private NumberScroller	sliderAge;
	private Button			btnContinue;


	private HoverToggle toggleTerms;
	private HoverToggle togglePolicy;


	//CONSTRUCTOR
	public AgeScreen() : base(eState.age, false, false)
	{
		
	}

	//INIT
	public override void Init()
	{
		base.Init();

		sliderAge = Get<NumberScroller>("ageScroller");
		sliderAge.onValueChanged.AddListener(AgeUpdated);

		Get<DepressButton>("btnOk").onClick.AddListener(OnClickOk);

		Get<AutoSelectOther>("AutoSelect").ProcessDirectionCallback += AutoSelectAge;
	}

	//ENTER
	public override void Enter()
	{
		base.Enter();

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);

		// Coming back from the help center keeps the age that was already chosen, so the reset
		// only happens on a fresh entry.
		if(UIManager.last != eState.helpCenter)
		{
			sliderAge.SelectedValue = 6;
			// This matches the scroller value of 6 until AgeUpdated fires.
			Settings.age = 6;
		}

		Data.tracking.t_Age_Gate.LogScreen(new Dimension[]{Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())});

		hoverManager.SetFocus(Get<HoverNumberScroller>("ageScroller/iconHandle"), true);
	}

	public void AgeUpdated(float value)
	{
		Settings.age = (int)value;
	}

	//CALLBACKS
	private void OnClickOk()
	{
		// A zero in either the stored user age or the scroller reading counts as no age entered.
		if (RiskUser.Age == 0 || sliderAge.SelectedValue == 0)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_ageNotEntered);
		}
		else
		{
			UIManager.Goto(eState.createProfile);
		}
	}

	public override void AndroidBackButton()
	{
		QuitApp();
		return;
	}

	/// <summary>
	/// Down leads to toggleTerms, the other three directions defer to the auto selector, and any
	/// other direction returns null.
	/// </summary>
	private Selectable AutoSelectAge (AutoSelectOther autoSelector, MoveDirection direction)
	{
		switch (direction)
		{
			case MoveDirection.Down:
				return toggleTerms;
			case MoveDirection.Left:
			case MoveDirection.Right:
			case MoveDirection.Up:
				return autoSelector.FindInDirection(direction);
		}

		return null;
	}
}
