// Stand-in for DOTween's internal DG.Tweening.Core.Enums: how a tween is moved to a new position.
namespace DG.Tweening.Core.Enums
{
	/// <summary>
	/// Update: the regular per-frame advance, which fires every callback. Goto: a jump made by
	/// Complete, which fires OnUpdate and OnComplete but not OnStart or OnStepComplete.
	/// </summary>
	internal enum UpdateMode
	{
		Update,
		Goto
	}
}
