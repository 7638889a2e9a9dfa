// Stand-in for DG.Tweening.Sequence: tweens and intervals laid one after the other on a time
// line that plays, loops and is killed as one tween.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> sequencedTweens = new List<Tween>();

		internal Sequence()
		{
			tweenType = TweenType.Sequence;
			easeType = Ease.Linear;
		}

		/// <summary>Places a tween at the end: from then on it is run by the sequence only.</summary>
		internal void DoAppend(Tween t)
		{
			float at = duration + t.delay;
			t.isSequenced = true;
			if (t.loops < 0) {
				t.loops = 1;
			}
			t.autoKill = false;
			t.delay = 0;
			t.elapsedDelay = 0;
			t.delayComplete = true;
			t.sequencedPosition = at;
			t.sequencedEndPosition = at + t.duration * t.loops;
			if (t.sequencedEndPosition > duration) {
				duration = t.sequencedEndPosition;
			}
			sequencedTweens.Add(t);
		}

		internal override bool Startup()
		{
			// An empty sequence with nothing to call back has nothing to do.
			return sequencedTweens.Count > 0 || onStart != null || onUpdate != null || onStepComplete != null || onComplete != null;
		}

		/// <summary>
		/// Walks the time line from the previous state to the current one, loop by loop: a
		/// Restart loop rewinds the nested tweens before playing again, a Yoyo loop plays back.
		/// </summary>
		internal override void ApplyState(int prevLoops, float prevPosition, bool wasComplete, UpdateMode mode)
		{
			int fromLoop = wasComplete ? System.Math.Max(0, loops - 1) : prevLoops;
			float from = wasComplete ? duration : prevPosition;
			int toLoop = currentLoop;
			while (fromLoop < toLoop && active) {
				ApplyRange(LocalTime(fromLoop, from), LocalTime(fromLoop, duration), mode);
				fromLoop++;
				if (loopType != LoopType.Yoyo) {
					ApplyRange(duration, 0, mode);
				}
				from = 0;
			}
			if (active) {
				ApplyRange(LocalTime(toLoop, from), LocalTime(toLoop, position), mode);
			}
		}

		float LocalTime(int loop, float pos)
		{
			return EaseManager.Evaluate(this, LoopTime(loop, pos), duration) * duration;
		}

		/// <summary>Moves the nested tweens that lie between two times of the time line, in playing order.</summary>
		void ApplyRange(float from, float to, UpdateMode mode)
		{
			if (to >= from) {
				for (int i = 0; i < sequencedTweens.Count && active; i++) {
					Tween t = sequencedTweens[i];
					if (t.active && t.sequencedPosition <= to && t.sequencedEndPosition >= from) {
						t.Goto(to - t.sequencedPosition, mode);
					}
				}
			} else {
				for (int i = sequencedTweens.Count - 1; i >= 0 && active; i--) {
					Tween t = sequencedTweens[i];
					if (t.active && t.startupDone && t.sequencedPosition <= from && t.sequencedEndPosition >= to) {
						t.Goto(to - t.sequencedPosition, mode);
					}
				}
			}
		}
	}
}
