// Stand-in for DOTween's public enums (DG.Tweening.Ease, LoopType, RotateMode, LogBehaviour,
// TweenType): only the values the game uses, plus the ones the stand-in itself needs.
namespace DG.Tweening
{
	/// <summary>
	/// Easing of a tween. Linear is what intervals and sequences use; OutQuad is the default of a
	/// tweener. INTERNAL_Custom is set by SetEase(AnimationCurve).
	/// </summary>
	public enum Ease
	{
		Linear,
		InQuad,
		OutQuad,
		InBack,
		OutBack,
		INTERNAL_Custom
	}

	public enum LoopType
	{
		Restart,
		Yoyo,
		Incremental
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		LocalAxisAdd
	}

	public enum LogBehaviour
	{
		Default,
		Verbose
	}

	public enum TweenType
	{
		Tweener,
		Sequence
	}
}
