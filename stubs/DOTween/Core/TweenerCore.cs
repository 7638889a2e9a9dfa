// Stand-in for DOTween's typed tweener (DG.Tweening.Core.TweenerCore): reads the start value
// through its getter when it starts, and writes start + change * ease through its setter; the
// per-type arithmetic and options are in its plugin.
using System;
using DG.Tweening.Plugins;

namespace DG.Tweening.Core
{
	internal sealed class TweenerCore<T> : Tweener
	{
		internal DOGetter<T> getter;
		internal DOSetter<T> setter;
		internal T startValue;
		internal T endValue;
		internal T changeValue;
		internal TweenPlugin<T> plugin;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, TweenPlugin<T> plugin)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration > 0 ? duration : 0;
			this.plugin = plugin;
		}

		internal override bool Startup()
		{
			try {
				startValue = getter();
			} catch (Exception) {
				return false;
			}
			plugin.SetChangeValue(this);
			return true;
		}

		internal override void ApplyValue(float easeVal, int incrementalLoops)
		{
			plugin.EvaluateAndApply(this, easeVal, incrementalLoops);
		}
	}
}
