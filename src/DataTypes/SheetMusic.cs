namespace DataTypes {
	/// <summary>
	/// Music tracks, made like the sound effects.
	/// </summary>
	public class SheetMusic : Sheet<DAudio> {
		public DAudio music_menu;
		public DAudio music_game;

		public override void Init() {
			music_menu = SheetAudio.Sound("music_menu");
			music_game = SheetAudio.Sound("music_game");

			SetRows(a => a.id, music_menu, music_game);
		}
	}
}
