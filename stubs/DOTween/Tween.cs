// Stand-in for DG.Tweening.Tween: the base of tweeners and sequences. Holds the timing state
// (delay, loops, position) and moves a tween to a new elapsed time, firing its callbacks.
using System;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween : ABSSequentiable
	{
		/// <summary>
		/// The object a shortcut animates (a Component or Material); DOTween.Kill(target) and
		/// DOKill find tweens by it, and a destroyed target kills its tween quietly.
		/// </summary>
		internal object target;
		/// <summary>The id that SetId gives; DOTween.Kill and IsTweening find tweens by it too.</summary>
		internal object id;
		internal bool isIndependentUpdate;
		internal bool autoKill = true;

		internal float delay;
		internal float elapsedDelay;
		internal bool delayComplete;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease easeType = Ease.Linear;
		internal AnimationCurve easeCurve;
		internal float easeCurveLength;

		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;

		internal bool active;
		internal bool isPlaying;
		internal bool isComplete;
		internal bool startupDone;
		internal bool playedOnce;
		internal bool isSequenced;

		/// <summary>Time played since the delay ended, over all loops.</summary>
		internal float elapsed;
		internal int completedLoops;
		/// <summary>Time inside the current loop, 0..duration.</summary>
		internal float position;

		/// <summary>Prepares the tween when it first plays; false when it cannot run.</summary>
		internal abstract bool Startup();

		/// <summary>Applies the state in completedLoops/position, coming from the given one.</summary>
		internal abstract void ApplyState(int prevLoops, float prevPosition, bool wasComplete, UpdateMode mode);

		internal float fullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		internal bool isTargetDestroyed
		{
			get {
				UnityEngine.Object o = target as UnityEngine.Object;
				return (object)o != null && o == null;
			}
		}

		/// <summary>
		/// Moves the tween to the given elapsed time (after its delay) and fires the callbacks
		/// that the move passes.
		/// </summary>
		internal void Goto(float toElapsed, UpdateMode mode)
		{
			if (isTargetDestroyed) {
				TweenManager.Despawn(this);
				return;
			}
			if (!startupDone) {
				startupDone = true;
				if (!Startup()) {
					TweenManager.Despawn(this);
					return;
				}
			}
			if (!playedOnce && mode == UpdateMode.Update) {
				playedOnce = true;
				if (onStart != null && !Callback(onStart)) {
					return;
				}
			}

			int prevLoops = completedLoops;
			float prevPosition = position;
			bool wasComplete = isComplete;
			SetElapsed(toElapsed);
			if (isComplete && !isSequenced) {
				isPlaying = false;
			}
			ApplyState(prevLoops, prevPosition, wasComplete, mode);
			if (!active) {
				return;
			}

			if (onUpdate != null && !Callback(onUpdate)) {
				return;
			}
			if (mode == UpdateMode.Update && onStepComplete != null) {
				for (int i = prevLoops; i < completedLoops; i++) {
					if (!Callback(onStepComplete)) {
						return;
					}
				}
			}
			if (isComplete && !wasComplete && onComplete != null) {
				Callback(onComplete);
			}
		}

		/// <summary>
		/// Frame times are added up in floats: a time this close to a loop's end counts as the
		/// end, so a timer fires on the frame that reaches it.
		/// </summary>
		internal const float TimeEpsilon = 0.0001f;

		void SetElapsed(float toElapsed)
		{
			if (toElapsed < 0) {
				toElapsed = 0;
			}
			if (loops >= 0 && toElapsed + TimeEpsilon >= duration * loops) {
				elapsed = duration * loops;
				completedLoops = loops;
				position = duration;
				isComplete = true;
			} else if (duration <= 0) {
				// An endless tween without length completes one loop per move.
				elapsed = 0;
				completedLoops++;
				position = 0;
				isComplete = false;
			} else {
				elapsed = toElapsed;
				completedLoops = (int)((toElapsed + TimeEpsilon) / duration);
				position = Math.Max(0, toElapsed - completedLoops * duration);
				isComplete = false;
			}
		}

		/// <summary>The loop being played (the last one once complete).</summary>
		internal int currentLoop
		{
			get { return isComplete ? Math.Max(0, loops - 1) : completedLoops; }
		}

		/// <summary>The time to evaluate inside a loop: a Yoyo plays every other loop backwards.</summary>
		internal float LoopTime(int loop, float pos)
		{
			return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - pos : pos;
		}

		/// <summary>
		/// Runs a callback; an exception in it is printed and does not reach the other tweens.
		/// Returns false when the tween is no longer active afterwards.
		/// </summary>
		internal bool Callback(TweenCallback callback)
		{
			try {
				callback();
			} catch (Exception e) {
				UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was caught > " + e);
			}
			return active;
		}
	}
}
