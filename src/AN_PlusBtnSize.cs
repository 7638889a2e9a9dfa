//Mapped to:
//com.google.android.gms.plus.PlusOneButton.PlusOneButton
// - SIZE_SMALL
// - SIZE_MEDIUM
// - SIZE_TALL
// - SIZE_STANDARD
public enum AN_PlusBtnSize 
{
	/// <summary>
	/// SIZE_SMALL is 0, not SIZE_STANDARD, so an unset field gives the small button.
	/// </summary>
	SIZE_SMALL   = 0,
	SIZE_MEDIUM  = 1,
	SIZE_TALL    = 2,
	SIZE_STANDARD= 3
}
