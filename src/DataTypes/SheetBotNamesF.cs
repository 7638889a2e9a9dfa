/*
 * Fills the female first-name table for robot players with eight rows, ids f1 to f8, each keyed by
 * its id through the selector given to SetRows.
 */
namespace DataTypes {
	/// <summary>
	/// First names for female robot players.
	/// </summary>
	public class SheetBotNamesF : Sheet<BotNamesF> {
		public override void Init() {
			SetRows(n => n.id,
				new BotNamesF("f1", "Anna"),
				new BotNamesF("f2", "Beth"),
				new BotNamesF("f3", "Clara"),
				new BotNamesF("f4", "Diana"),
				new BotNamesF("f5", "Elena"),
				new BotNamesF("f6", "Freya"),
				new BotNamesF("f7", "Grace"),
				new BotNamesF("f8", "Ines"));
		}
	}
}
