// Stand-in for DOTween's internal tween manager (DG.Tweening.Core.TweenManager): the list of
// running tweens, advanced once a frame by the hidden DOTweenComponent.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class TweenManager
	{
		static List<Tween> activeTweens = new List<Tween>(200);
		static DOTweenComponent instance;

		internal static void AddActiveTween(Tween t)
		{
			InitCheck();
			t.active = true;
			t.isPlaying = true;
			t.isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
			activeTweens.Add(t);
		}

		/// <summary>Creates the hidden updater object when there is none (first use or after Clear(true)).</summary>
		internal static void InitCheck()
		{
			if (instance != null) {
				return;
			}
			GameObject go = new GameObject("[DOTween]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<DOTweenComponent>();
		}

		internal static bool IsUpdater(DOTweenComponent component)
		{
			return ReferenceEquals(component, instance);
		}

		internal static void SetCapacity(int capacity)
		{
			if (capacity > activeTweens.Capacity) {
				activeTweens.Capacity = capacity;
			}
		}

		/// <summary>
		/// Advances every playing tween. Tweens made while this runs (in callbacks) are first
		/// advanced on the next update.
		/// </summary>
		internal static void Update(float deltaTime, float unscaledDeltaTime)
		{
			int count = activeTweens.Count;
			// A callback may clear the list (DOTween.Clear), hence the second bound.
			for (int i = 0; i < count && i < activeTweens.Count; i++) {
				Tween t = activeTweens[i];
				if (!t.active || t.isSequenced || !t.isPlaying) {
					continue;
				}
				try {
					Advance(t, t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
				} catch (Exception e) {
					Debug.LogWarning("DOTween: a tween failed and was killed > " + e);
					Despawn(t);
				}
			}
			activeTweens.RemoveAll(IsRemoved);
		}

		static void Advance(Tween t, float dt)
		{
			if (!t.delayComplete) {
				t.elapsedDelay += dt;
				if (t.elapsedDelay + Tween.TimeEpsilon < t.delay) {
					return;
				}
				dt = t.elapsedDelay - t.delay;
				t.elapsedDelay = t.delay;
				t.delayComplete = true;
			}
			t.Goto(t.elapsed + dt, UpdateMode.Update);
			if (t.active && t.isComplete && t.autoKill) {
				Despawn(t);
			}
		}

		static bool IsRemoved(Tween t)
		{
			return !t.active || t.isSequenced;
		}

		/// <summary>Kills a tween without callbacks; a sequence takes its nested tweens with it.</summary>
		internal static void Despawn(Tween t)
		{
			t.active = false;
			t.isPlaying = false;
			Sequence s = t as Sequence;
			if (s != null) {
				for (int i = 0; i < s.sequencedTweens.Count; i++) {
					Despawn(s.sequencedTweens[i]);
				}
			}
		}

		/// <summary>Goes to the end of a finite tween, firing OnComplete, and kills it if it auto-kills.</summary>
		internal static void Complete(Tween t)
		{
			if (!t.active || t.isSequenced || t.loops < 0) {
				return;
			}
			if (!t.isComplete) {
				t.delayComplete = true;
				t.Goto(t.fullDuration, UpdateMode.Goto);
				if (t.active && t.autoKill) {
					Despawn(t);
				}
			}
		}

		internal static void Kill(Tween t, bool complete)
		{
			if (!t.active || t.isSequenced) {
				return;
			}
			if (complete) {
				Complete(t);
			}
			Despawn(t);
		}

		/// <summary>Kills the running tweens whose target or id is the given object.</summary>
		internal static int KillByTarget(object target, bool complete)
		{
			int killed = 0;
			Tween[] tweens = activeTweens.ToArray();
			for (int i = 0; i < tweens.Length; i++) {
				Tween t = tweens[i];
				if (t.active && !t.isSequenced && IsMatch(t, target)) {
					Kill(t, complete);
					killed++;
				}
			}
			return killed;
		}

		internal static bool IsTweening(object targetOrId)
		{
			for (int i = 0; i < activeTweens.Count; i++) {
				if (activeTweens[i].active && IsMatch(activeTweens[i], targetOrId)) {
					return true;
				}
			}
			return false;
		}

		static bool IsMatch(Tween t, object targetOrId)
		{
			return ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId);
		}

		/// <summary>Kills every tween and, when asked, removes the updater (made again on next use).</summary>
		internal static void Clear(bool destroy)
		{
			for (int i = 0; i < activeTweens.Count; i++) {
				Despawn(activeTweens[i]);
			}
			activeTweens.Clear();
			if (destroy) {
				if (instance != null) {
					UnityEngine.Object.Destroy(instance.gameObject);
				}
				instance = null;
			}
		}
	}
}
