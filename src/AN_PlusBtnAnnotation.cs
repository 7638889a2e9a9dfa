//Mapped to:
// com.google.android.gms.plus.PlusOneButton.ANNOTATION_NONE
//-com.google.android.gms.plus.PlusOneButton.ANNOTATION_BUBBLE
//-com.google.android.gms.plus.PlusOneButton.ANNOTATION_INLINE
public enum AN_PlusBtnAnnotation
{
	/// <summary>
	/// Numbered 0 to 2 in the same order as the mapped constants listed above.
	/// </summary>
	ANNOTATION_NONE  = 0,
	ANNOTATION_BUBBLE= 1,
	ANNOTATION_INLINE= 2
}
