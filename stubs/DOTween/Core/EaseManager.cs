// Stand-in for DOTween's ease functions (DG.Tweening.Core.EaseManager): the standard easing
// formulas of the eases the game uses, and an AnimationCurve stretched over the tween.
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class EaseManager
	{
		const float Overshoot = 1.70158f;

		/// <summary>Eased progress (0 at the start, 1 at the end) at 'time' of 'duration'.</summary>
		internal static float Evaluate(Tween t, float time, float duration)
		{
			if (duration <= 0) {
				return 1;
			}
			float p = time / duration;
			switch (t.easeType) {
			case Ease.Linear:
				return p;
			case Ease.InQuad:
				return p * p;
			case Ease.OutQuad:
				return -p * (p - 2);
			case Ease.InBack:
				return p * p * ((Overshoot + 1) * p - Overshoot);
			case Ease.OutBack:
				p -= 1;
				return p * p * ((Overshoot + 1) * p + Overshoot) + 1;
			case Ease.INTERNAL_Custom:
				return t.easeCurve.Evaluate(p * t.easeCurveLength);
			default:
				return -p * (p - 2);
			}
		}

		/// <summary>The time of the curve's last key: the whole curve plays over the tween.</summary>
		internal static float CurveLength(AnimationCurve curve)
		{
			Keyframe[] keys = curve.keys;
			return keys.Length > 0 ? keys[keys.Length - 1].time : 0;
		}
	}
}
