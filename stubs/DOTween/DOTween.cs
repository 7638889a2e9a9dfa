// Stand-in for DG.Tweening.DOTween: global settings, set-up and the generic tween makers.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		/// <summary>New tweens use unscaled time (SetUpdate(true)) when this is set.</summary>
		public static bool defaultTimeScaleIndependent = false;
		internal static Ease defaultEaseType = Ease.OutQuad;
		internal static LogBehaviour logBehaviour = LogBehaviour.Default;

		/// <summary>
		/// Creates the updater. Tweens are never recycled here and safe mode is always on, so the
		/// first two settings change nothing.
		/// </summary>
		public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (logBehaviour != null) {
				DOTween.logBehaviour = logBehaviour.Value;
			}
			TweenManager.InitCheck();
		}

		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			TweenManager.SetCapacity(tweenersCapacity + sequencesCapacity);
		}

		/// <summary>Kills all tweens without callbacks; with destroy also removes the updater.</summary>
		public static void Clear(bool destroy = false)
		{
			TweenManager.Clear(destroy);
		}

		/// <summary>Kills the tweens whose target or id is the given object (completing them first if asked).</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null) {
				return 0;
			}
			return TweenManager.KillByTarget(targetOrId, complete);
		}

		public static bool IsTweening(object targetOrId)
		{
			return targetOrId != null && TweenManager.IsTweening(targetOrId);
		}

		public static Sequence Sequence()
		{
			Sequence s = new Sequence();
			TweenManager.AddActiveTween(s);
			return s;
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(new TweenerCore<float>(getter, setter, endValue, duration, new FloatPlugin()));
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, new Vector2Plugin()));
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, new Vector3Plugin()));
		}

		/// <summary>Tweens only the alpha of a colour; the other channels stay as they are.</summary>
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			ColorPlugin plugin = new ColorPlugin();
			plugin.alphaOnly = true;
			return Add(new TweenerCore<Color>(getter, setter, new Color(0, 0, 0, endValue), duration, plugin));
		}

		internal static TweenerCore<Color> ToColor(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Add(new TweenerCore<Color>(getter, setter, endValue, duration, new ColorPlugin()));
		}

		internal static TweenerCore<T> Add<T>(TweenerCore<T> t)
		{
			TweenManager.AddActiveTween(t);
			return t;
		}
	}
}
