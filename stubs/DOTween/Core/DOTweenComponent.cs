// Stand-in for DOTween's hidden updater (DG.Tweening.Core.DOTweenComponent): lives on the
// "[DOTween]" object and advances the tweens once a frame with the engine's frame times.
using UnityEngine;

namespace DG.Tweening.Core
{
	internal class DOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			// An updater removed by DOTween.Clear(true) may still get this frame's update.
			if (!TweenManager.IsUpdater(this)) {
				return;
			}
			TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
		}
	}
}
