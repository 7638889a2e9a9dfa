/*
 * Stores a set of labelled animation curves with a shared duration and delay, and turns them into
 * one text string and back through data. Curves are joined with '#', and each one is written by
 * Encode and read back by Decode.
 */
using UnityEngine;
using System.Globalization;

public class DAnimationCurve {

	public string id;
	public float duration;
	public float delay;
	public string[] labels = new string[]{};
	public AnimationCurve[] curves = new AnimationCurve[]{};
	public const char encodingSplitChar = ',';





	public string data {
		get { 
			var s = new string[curves.Length];
			for(int i = 0; i < curves.Length; i++) s[i] = Encode(curves[i]);
			return string.Join("#", s);
		}
		set {
			var s = value.Split(new[] {'#'});
			// Sizes curves by labels, so labels must be set before data; extra segments are
			// dropped and missing ones become empty curves.
			curves = new AnimationCurve[labels.Length];
			for(int i = 0; i < curves.Length; i++){
				if(i < s.Length) curves[i] = Decode(s[i]);
				else curves[i] = new AnimationCurve();
			}
		}
	}

	AnimationCurve Decode (string data){
		// An empty segment stands for a curve with no keys.
		if(data == string.Empty) return new AnimationCurve();
		var elements = data.Split(new [] {encodingSplitChar});
		int index = 0;
		// The first element is the key count, followed by four floats per key in the order time,
		// value, inTangent, outTangent.
		int endIndex = int.Parse(elements[index++]);
		var keys = new Keyframe[endIndex];
		for(var i = 0; i < endIndex; i++){
			float time = float.Parse(elements[index++], CultureInfo.InvariantCulture);
			float value = float.Parse(elements[index++], CultureInfo.InvariantCulture);
			float inTangent = float.Parse(elements[index++], CultureInfo.InvariantCulture);
			float outTangent = float.Parse(elements[index++], CultureInfo.InvariantCulture);
			keys[i] = new Keyframe(time, value, inTangent, outTangent);
		}
		return new AnimationCurve(keys);
	}
	
	/// <summary>
	/// Uses invariant-culture ToString, which must match float.Parse in Decode.
	/// </summary>
	string Encode (AnimationCurve curve) {
		// Example: one key at time 0, value 1, with flat tangents encodes as "1,0,1,0,0".
		var s = curve.keys.Length.ToString();
		foreach(var key in curve.keys){
			s += encodingSplitChar + key.time.ToString(CultureInfo.InvariantCulture);
			s += encodingSplitChar + key.value.ToString(CultureInfo.InvariantCulture);
			s += encodingSplitChar + key.inTangent.ToString(CultureInfo.InvariantCulture);
			s += encodingSplitChar + key.outTangent.ToString(CultureInfo.InvariantCulture);
		}
		return s;
	}
}
