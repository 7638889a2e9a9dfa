namespace DataTypes {
	/// <summary>
	/// One row of the animation table: a duration, a delay and labelled easing curves.
	/// </summary>
	public class Ani : DAnimationCurve {
		/// <summary>
		/// labels are set before data, since the data setter makes one curve per label. data holds
		/// one curve per label in the DAnimationCurve string format.
		/// </summary>
		public Ani(string id, float duration, float delay, string[] labels, string data) {
			this.id = id;
			this.duration = duration;
			this.delay = delay;
			this.labels = labels;
			this.data = data;
		}
	}
}
