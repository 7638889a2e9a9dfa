// Stand-in for DOTween's value plugins (DG.Tweening.Plugins): the arithmetic of each animated
// type, with the options the shortcuts use (snapping, one axis, alpha only, rotation modes, shake).
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Plugins
{
	internal abstract class TweenPlugin<T>
	{
		/// <summary>Called at startup, once the start value has been read.</summary>
		internal abstract void SetChangeValue(TweenerCore<T> t);
		internal abstract void EvaluateAndApply(TweenerCore<T> t, float easeVal, int incrementalLoops);
	}

	internal sealed class FloatPlugin : TweenPlugin<float>
	{
		internal override void SetChangeValue(TweenerCore<float> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void EvaluateAndApply(TweenerCore<float> t, float easeVal, int incrementalLoops)
		{
			t.setter(t.startValue + t.changeValue * (incrementalLoops + easeVal));
		}
	}

	internal sealed class Vector2Plugin : TweenPlugin<Vector2>
	{
		internal bool snapping;

		internal override void SetChangeValue(TweenerCore<Vector2> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void EvaluateAndApply(TweenerCore<Vector2> t, float easeVal, int incrementalLoops)
		{
			Vector2 v = t.startValue + t.changeValue * (incrementalLoops + easeVal);
			if (snapping) {
				v.x = Mathf.Round(v.x);
				v.y = Mathf.Round(v.y);
			}
			t.setter(v);
		}
	}

	internal enum AxisConstraint
	{
		None,
		X,
		Y,
		Z
	}

	/// <summary>With an axis constraint only that axis moves; the others are read live each update.</summary>
	internal sealed class Vector3Plugin : TweenPlugin<Vector3>
	{
		internal bool snapping;
		internal AxisConstraint axis;

		internal override void SetChangeValue(TweenerCore<Vector3> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void EvaluateAndApply(TweenerCore<Vector3> t, float easeVal, int incrementalLoops)
		{
			Vector3 v = t.startValue + t.changeValue * (incrementalLoops + easeVal);
			if (snapping) {
				v.x = Mathf.Round(v.x);
				v.y = Mathf.Round(v.y);
				v.z = Mathf.Round(v.z);
			}
			if (axis != AxisConstraint.None) {
				Vector3 current = t.getter();
				switch (axis) {
				case AxisConstraint.X:
					current.x = v.x;
					break;
				case AxisConstraint.Y:
					current.y = v.y;
					break;
				default:
					current.z = v.z;
					break;
				}
				v = current;
			}
			t.setter(v);
		}
	}

	/// <summary>With alphaOnly only the alpha moves; the colour is read live each update.</summary>
	internal sealed class ColorPlugin : TweenPlugin<Color>
	{
		internal bool alphaOnly;

		internal override void SetChangeValue(TweenerCore<Color> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void EvaluateAndApply(TweenerCore<Color> t, float easeVal, int incrementalLoops)
		{
			float f = incrementalLoops + easeVal;
			if (alphaOnly) {
				Color c = t.getter();
				c.a = t.startValue.a + t.changeValue.a * f;
				t.setter(c);
			} else {
				t.setter(t.startValue + t.changeValue * f);
			}
		}
	}

	/// <summary>
	/// Rotation in Euler angles. Fast takes the shortest way to the end angles, FastBeyond360
	/// turns the full difference, LocalAxisAdd adds the end value as a turn about the local axes.
	/// </summary>
	internal sealed class RotatePlugin : TweenPlugin<Vector3>
	{
		internal RotateMode mode;
		internal Transform transform;
		Quaternion startRotation;

		internal override void SetChangeValue(TweenerCore<Vector3> t)
		{
			if (mode == RotateMode.LocalAxisAdd) {
				startRotation = transform.localRotation;
				t.changeValue = t.endValue;
				return;
			}
			if (mode == RotateMode.FastBeyond360) {
				t.changeValue = t.endValue - t.startValue;
				return;
			}
			Vector3 end = t.endValue;
			end.x = end.x > 360 ? end.x % 360 : end.x;
			end.y = end.y > 360 ? end.y % 360 : end.y;
			end.z = end.z > 360 ? end.z % 360 : end.z;
			Vector3 change = end - t.startValue;
			change.x = Shortest(change.x);
			change.y = Shortest(change.y);
			change.z = Shortest(change.z);
			t.changeValue = change;
		}

		static float Shortest(float angle)
		{
			float abs = angle > 0 ? angle : -angle;
			if (abs > 180) {
				return angle > 0 ? -(360 - abs) : 360 - abs;
			}
			return angle;
		}

		internal override void EvaluateAndApply(TweenerCore<Vector3> t, float easeVal, int incrementalLoops)
		{
			Vector3 turn = t.changeValue * (incrementalLoops + easeVal);
			if (mode == RotateMode.LocalAxisAdd) {
				transform.localRotation = startRotation;
				transform.Rotate(turn.x, turn.y, turn.z);
			} else {
				t.setter(t.startValue + turn);
			}
		}
	}

	/// <summary>
	/// Shake: at startup lays out vibrato * duration random offsets around the start position,
	/// each roughly opposite the one before and, with fadeOut, weaker; the tween runs through
	/// them and ends back on the start position.
	/// </summary>
	internal sealed class ShakePlugin : TweenPlugin<Vector3>
	{
		static readonly System.Random random = new System.Random();

		internal float strength;
		internal int vibrato;
		internal float randomness;
		internal bool snapping;
		internal bool fadeOut;
		Vector3[] points;

		internal override void SetChangeValue(TweenerCore<Vector3> t)
		{
			int count = Math.Max(2, (int)(vibrato * t.duration));
			points = new Vector3[count + 1];
			points[0] = t.startValue;
			Vector3 direction = RandomDirection();
			for (int i = 1; i < count; i++) {
				float power = fadeOut ? strength * (count - i) / count : strength;
				Vector3 next = RandomDirection();
				// A direction too far from the opposite of the last one (over 'randomness' degrees)
				// is mirrored across the plane of the last one.
				float maxDot = Mathf.Cos(Mathf.Clamp(randomness, 0, 180) * Mathf.Deg2Rad);
				float dot = Vector3.Dot(next, direction);
				if (-dot < maxDot) {
					next = next - direction * (2f * dot);
				}
				direction = next;
				points[i] = t.startValue + direction * power;
			}
			points[count] = t.startValue;
		}

		static Vector3 RandomDirection()
		{
			Vector3 v;
			do {
				v = new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
			} while (v.sqrMagnitude < 0.0001f || v.sqrMagnitude > 1f);
			return v.normalized;
		}

		internal override void EvaluateAndApply(TweenerCore<Vector3> t, float easeVal, int incrementalLoops)
		{
			int segments = points.Length - 1;
			float f = Mathf.Clamp01(easeVal) * segments;
			int i = Math.Min(segments - 1, (int)f);
			Vector3 v = Vector3.Lerp(points[i], points[i + 1], f - i);
			if (snapping) {
				v.x = Mathf.Round(v.x);
				v.y = Mathf.Round(v.y);
				v.z = Mathf.Round(v.z);
			}
			t.setter(v);
		}
	}
}
