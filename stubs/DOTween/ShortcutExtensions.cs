// Stand-in for DG.Tweening.ShortcutExtensions: tweens of engine objects (transform, audio,
// material) made straight from the object, which becomes the tween's target.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			endValue = Mathf.Clamp01(endValue);
			Tweener t = DOTween.To(() => target.volume, x => target.volume = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOFade(this Material target, float endValue, float duration)
		{
			Tweener t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
			t.target = target;
			return t;
		}

		/// <summary>Tweens the named colour property of the material.</summary>
		public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
		{
			// This stub builds the tween even when the material has no property of that name;
			// DOTween first checks Material.HasProperty and, when it is false, returns null
			// instead of a tween (logging a warning when its log settings allow).
			Tweener t = DOTween.ToColor(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration);
			t.target = target;
			return t;
		}

		/// <summary>Kills the tweens made from this component (completing them first if asked).</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3To(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3To(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3To(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, snapping);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3To(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);
		}

		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3To(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0, 0, endValue), duration, AxisConstraint.Z, snapping);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			// This stub reads and writes eulerAngles through its own RotatePlugin; DOTween's
			// DORotate tweens transform.rotation as a quaternion, taking the Euler end value and
			// the RotateMode as options, and DOLocalRotate does the same with localRotation.
			return RotateTo(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, mode);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return RotateTo(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, mode);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3To(target, () => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return Vector3To(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, false);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return Vector3To(target, () => target.localScale, x => target.localScale = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, false);
		}

		public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
		{
			return Vector3To(target, () => target.localScale, x => target.localScale = x, new Vector3(0, 0, endValue), duration, AxisConstraint.Z, false);
		}

		/// <summary>Shakes the local position around where it is and brings it back there.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			ShakePlugin plugin = new ShakePlugin();
			plugin.strength = strength;
			plugin.vibrato = vibrato;
			plugin.randomness = randomness;
			plugin.snapping = snapping;
			plugin.fadeOut = fadeOut;
			TweenerCore<Vector3> t = DOTween.Add(new TweenerCore<Vector3>(() => target.localPosition, x => target.localPosition = x, Vector3.zero, duration, plugin));
			t.target = target;
			return t;
		}

		static Tweener Vector3To(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, AxisConstraint axis, bool snapping)
		{
			Vector3Plugin plugin = new Vector3Plugin();
			plugin.axis = axis;
			plugin.snapping = snapping;
			TweenerCore<Vector3> t = DOTween.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, plugin));
			t.target = target;
			return t;
		}

		static Tweener RotateTo(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
		{
			RotatePlugin plugin = new RotatePlugin();
			plugin.mode = mode;
			plugin.transform = target;
			TweenerCore<Vector3> t = DOTween.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, plugin));
			t.target = target;
			return t;
		}
	}
}
