namespace DataTypes {
	/// <summary>
	/// One avatar row. pack is the pack that sells the avatar; an avatar of the classic pack is
	/// free.
	/// </summary>
	public class Avatars : DAvatar {
		public bool isMale;

		/// <summary>
		/// colors holds hue, saturation and value for each of the six player colours, 18 floats.
		/// </summary>
		public Avatars(string id, DPack.ePack pack, string reference, string spine, float[] colors, string thumbnail, bool isMale) {
			this.id = id;
			this.pack = pack;
			this.reference = reference;
			this.spine = spine;
			this.colors = colors;
			this.thumbnail = thumbnail;
			this.isMale = isMale;
		}
	}
}
