namespace DataTypes {
	/// <summary>
	/// One animation clip of an avatar. DAvatar groups the clips by their name without digits, so
	/// "talk2" counts as a talk clip; the clip named "idle" is the avatar's base idle.
	/// </summary>
	public class AvatarAnimations {
		public string avatar;
		public string clipName;

		public AvatarAnimations(string avatar, string clipName) {
			this.avatar = avatar;
			this.clipName = clipName;
		}
	}
}
