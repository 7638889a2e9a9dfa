using DG.Tweening.Core.Enums;

namespace DG.Tweening.Core
{
	/// <summary>
	/// Internal.
	/// Abstract clas that represents an object that can be added to a Sequence
	/// </summary>
	public abstract class ABSSequentiable
	{
		/// <summary>
		/// These are internal, so only code in this assembly sets them.
		/// </summary>
		internal TweenType tweenType;
		internal float sequencedPosition;
		internal float sequencedEndPosition;

		internal TweenCallback onStart;
	}
}
