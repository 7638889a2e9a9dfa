using UnityEngine;
using DG.Tweening;

public static class TweenerExtentions {

	/// <summary>
	/// Applies the curve whose label equals curveId as the ease, with the data delay plus
	/// additionalDelay. If no label matches, the tweener is left unchanged. playBackwards is not
	/// used.
	/// </summary>
	public static Tweener SetCurve (this Tweener tweener, DAnimationCurve curveData, string curveId, float additionalDelay = 0, bool playBackwards = false){
		AnimationCurve c = null;
		
		for(int i = 0; i < curveData.labels.Length; i++){
			if(curveData.labels[i] == curveId){
				c = curveData.curves[i];
				break;
			}
		}
		
		if(c != null){
			tweener
				.SetDelay(curveData.delay + additionalDelay)
				.SetEase(c);
		}
		return tweener;
	}

	/// <summary>
	/// Applies the first curve of the data, with its delay, as the ease.
	/// </summary>
	public static Tweener SetCurve (this Tweener tweener, DAnimationCurve curveData){
		if(curveData.labels.Length == 0) return tweener;
		return tweener.SetCurve(curveData, curveData.labels[0]);
	}
}
