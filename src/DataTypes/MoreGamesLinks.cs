namespace DataTypes {
	/// <summary>
	/// A store link; droidLink is the Android store address.
	/// </summary>
	public class MoreGamesLinks {
		public string id;
		public string droidLink;

		public MoreGamesLinks(string id, string droidLink) {
			this.id = id;
			this.droidLink = droidLink;
		}
	}
}
