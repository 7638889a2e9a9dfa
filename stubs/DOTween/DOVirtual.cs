// Stand-in for DG.Tweening.DOVirtual: tweens that animate no object, used as timers.

namespace DG.Tweening
{
	public static class DOVirtual
	{
		/// <summary>Calls back once after 'delay' seconds, by default in unscaled time.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return DOTween.Sequence().AppendInterval(delay).OnStepComplete(callback).SetUpdate(ignoreTimeScale);
		}

		/// <summary>Tweens a float from 'from' to 'to', handing each new value to onVirtualUpdate.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, x => { value = x; onVirtualUpdate(value); }, to, duration);
		}
	}
}
