// Stand-in for DG.Tweening.TweenExtensions: controlling and querying a tween (a null or killed
// tween is ignored, as in DOTween).
using DG.Tweening.Core;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		/// <summary>Goes to the end of a finite tween, firing OnComplete (endless loops are left as they are).</summary>
		public static void Complete(this Tween t)
		{
			if (t != null) {
				TweenManager.Complete(t);
			}
		}

		/// <summary>Kills the tween, first completing it when asked. A nested tween is left to its sequence.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t != null) {
				TweenManager.Kill(t, complete);
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.isPlaying;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced) {
				t.isPlaying = false;
			}
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced) {
				t.isPlaying = true;
			}
			return t;
		}
	}
}
