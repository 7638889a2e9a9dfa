/*
 * Fills the robot players' surname table with eight rows, ids s1 to s8, each keyed by its id
 * through the selector given to SetRows.
 */
namespace DataTypes {
	/// <summary>
	/// Surnames for robot players.
	/// </summary>
	public class SheetBotNamesSur : Sheet<BotNamesSur> {
		public override void Init() {
			SetRows(n => n.id,
				new BotNamesSur("s1", "Baker"),
				new BotNamesSur("s2", "Costa"),
				new BotNamesSur("s3", "Dubois"),
				new BotNamesSur("s4", "Fischer"),
				new BotNamesSur("s5", "Moreau"),
				new BotNamesSur("s6", "Novak"),
				new BotNamesSur("s7", "Rossi"),
				new BotNamesSur("s8", "Walker"));
		}
	}
}
