// Stand-in for DG.Tweening.ShortcutExtensions46: tweens of UI objects (RectTransform, Graphic,
// CanvasGroup) made straight from the object, which becomes the tween's target.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions46
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			Vector2Plugin plugin = new Vector2Plugin();
			plugin.snapping = snapping;
			TweenerCore<Vector2> t = DOTween.Add(new TweenerCore<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, plugin));
			t.target = target;
			return t;
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			Tweener t = DOTween.ToColor(() => target.color, x => target.color = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			Tweener t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			Tweener t = DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration);
			t.target = target;
			return t;
		}
	}
}
