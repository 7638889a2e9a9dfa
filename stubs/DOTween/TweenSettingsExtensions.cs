// Stand-in for DG.Tweening.TweenSettingsExtensions: setting up a tween or sequence (chainable;
// a null or killed tween is left as it is, as in DOTween).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced && !t.startupDone) {
				t.delay = delay > 0 ? delay : 0;
				t.elapsedDelay = 0;
				t.delayComplete = false;
			}
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			if (t != null && t.active) {
				t.id = id;
			}
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active) {
				t.easeType = ease;
				t.easeCurve = null;
			}
			return t;
		}

		/// <summary>Eases by the curve, stretched so that its whole length plays over the tween.</summary>
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (t != null && t.active) {
				t.easeType = Ease.INTERNAL_Custom;
				t.easeCurve = animCurve;
				t.easeCurveLength = EaseManager.CurveLength(animCurve);
			}
			return t;
		}

		/// <summary>Plays the tween 'loops' times in all (-1: for ever).</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			return SetLoops(t, loops, t != null ? t.loopType : LoopType.Restart);
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced && !t.startupDone) {
				t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
				t.loopType = loopType;
			}
			return t;
		}

		/// <summary>true: the tween runs in unscaled time, unaffected by Time.timeScale.</summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t != null && t.active) {
				t.isIndependentUpdate = isIndependentUpdate;
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) {
				t.onStart = action;
			}
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) {
				t.onUpdate = action;
			}
			return t;
		}

		/// <summary>Called at the end of every loop.</summary>
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) {
				t.onStepComplete = action;
			}
			return t;
		}

		/// <summary>Called once the tween has played all its loops.</summary>
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) {
				t.onComplete = action;
			}
			return t;
		}

		/// <summary>Adds a tween at the end of a sequence that has not started yet.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			if (s != null && s.active && !s.startupDone && t != null && t.active && !t.isSequenced) {
				s.DoAppend(t);
			}
			return s;
		}

		/// <summary>Adds a pause at the end of a sequence that has not started yet.</summary>
		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (s != null && s.active && !s.startupDone && interval > 0) {
				s.duration += interval;
			}
			return s;
		}
	}
}
