namespace DataTypes {
	/// <summary>
	/// The avatars. Entry 0 is the blank avatar of an empty seat and is never offered; the classic
	/// avatars are free and each sold pack has one of its own.
	/// </summary>
	public class SheetAvatars : Sheet<Avatars> {
		public Avatars AVATAR1MFR;
		public Avatars AVATAR3MGB;
		public Avatars AVATAR7FRU;

		public override void Init() {
			AVATAR1MFR = Avatar("AVATAR1MFR", DPack.ePack.classic, true);
			AVATAR3MGB = Avatar("AVATAR3MGB", DPack.ePack.classic, true);
			AVATAR7FRU = Avatar("AVATAR7FRU", DPack.ePack.classic, false);

			SetRows(a => a.id,
				Avatar("AVATAR0", DPack.ePack.classic, true),
				AVATAR1MFR,
				Avatar("AVATAR2FUS", DPack.ePack.classic, false),
				AVATAR3MGB,
				Avatar("AVATAR4FDE", DPack.ePack.classic, false),
				Avatar("AVATAR5MUS", DPack.ePack.classic, true),
				Avatar("AVATAR6FBR", DPack.ePack.classic, false),
				AVATAR7FRU,
				Avatar("AVATAR8MCN", DPack.ePack.classic, true),
				Avatar("AVATAR9FFR", DPack.ePack.france, false),
				Avatar("AVATAR10MPI", DPack.ePack.pirate, true),
				Avatar("AVATAR11MDO", DPack.ePack.winter, true));
		}

		static Avatars Avatar(string id, DPack.ePack pack, bool isMale) {
			// Hue shift, saturation and value for red, blue, green, yellow, purple and black.
			float[] colors = new float[] {
				0f, 1f, 1f,
				0.6f, 1f, 1f,
				0.33f, 1f, 1f,
				0.16f, 1f, 1f,
				0.8f, 1f, 1f,
				0f, 0f, 0.3f
			};
			return new Avatars(id, pack, string.Empty, id, colors, id, isMale);
		}
	}
}
