namespace DataTypes {
	/// <summary>
	/// One achievement row; progress is kept by DAchievements in Settings.
	/// </summary>
	public class Achievements : DAchievements {
		public Achievements(string id, string idGooglePlay, string idApple, int valueToUnlock) {
			this.id = id;
			this.idGooglePlay = idGooglePlay;
			this.idApple = idApple;
			this.valueToUnlock = valueToUnlock;
		}
	}
}
