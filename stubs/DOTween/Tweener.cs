// Stand-in for DG.Tweening.Tweener: a tween that animates one value from its current state to an
// end value (the typed work is in DG.Tweening.Core.TweenerCore<T>).
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;

namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		internal Tweener()
		{
			tweenType = TweenType.Tweener;
			easeType = DOTween.defaultEaseType;
		}

		/// <summary>Writes the value for the given eased progress of the current loop.</summary>
		internal abstract void ApplyValue(float easeVal, int incrementalLoops);

		internal override void ApplyState(int prevLoops, float prevPosition, bool wasComplete, UpdateMode mode)
		{
			int loop = currentLoop;
			float easeVal = EaseManager.Evaluate(this, LoopTime(loop, position), duration);
			int increments = loopType == LoopType.Incremental ? loop : 0;
			try {
				ApplyValue(easeVal, increments);
			} catch (System.Exception e) {
				// Safe mode: a target or field that went missing kills the tween, not the others.
				if (DOTween.logBehaviour == LogBehaviour.Verbose) {
					UnityEngine.Debug.LogWarning("DOTween: a tween's target or field is missing, the tween was killed > " + e.Message);
				}
				TweenManager.Despawn(this);
			}
		}
	}
}
