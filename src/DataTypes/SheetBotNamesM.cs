/*
 * Fills the male first-name table for robot players with eight rows, ids m1 to m8, each keyed by
 * its id through SetRows' selector.
 */
namespace DataTypes {
	/// <summary>
	/// First names for male robot players.
	/// </summary>
	public class SheetBotNamesM : Sheet<BotNamesM> {
		public override void Init() {
			SetRows(n => n.id,
				new BotNamesM("m1", "Adam"),
				new BotNamesM("m2", "Ben"),
				new BotNamesM("m3", "Carlos"),
				new BotNamesM("m4", "David"),
				new BotNamesM("m5", "Erik"),
				new BotNamesM("m6", "Felix"),
				new BotNamesM("m7", "Hugo"),
				new BotNamesM("m8", "Ivan"));
		}
	}
}
