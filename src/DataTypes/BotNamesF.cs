/*
 * One row of a bot name table: an id and its name.
 */
namespace DataTypes {
	public class BotNamesF : DBotName {
		public string id;

		public BotNamesF(string id, string name) {
			this.id = id;
			this.name = name;
		}
	}
}
