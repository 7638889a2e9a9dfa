namespace DataTypes {
	/// <summary>
	/// The animation clips of every avatar that has art of its own. The table is read by position.
	/// </summary>
	public class SheetAvatarAnimations : Sheet<AvatarAnimations> {
		public override void Init() {
			string[] avatars = new string[] {
				"AVATAR0", "AVATAR1MFR", "AVATAR2FUS", "AVATAR3MGB", "AVATAR4FDE", "AVATAR5MUS",
				"AVATAR6FBR", "AVATAR7FRU", "AVATAR8MCN", "AVATAR9FFR", "AVATAR10MPI", "AVATAR11MDO"
			};
			string[] clips = new string[] { "idle", "idle2", "victory", "lose", "popup", "popdown", "talk" };

			AvatarAnimations[] rows = new AvatarAnimations[avatars.Length * clips.Length];
			for (int i = 0; i < avatars.Length; i++) {
				for (int j = 0; j < clips.Length; j++) {
					rows[i * clips.Length + j] = new AvatarAnimations(avatars[i], clips[j]);
				}
			}
			SetRows(a => null, rows);
		}
	}
}
