/*
 * One row of a bot name table: an id and its name.
 */
namespace DataTypes {
	public class BotNamesM : DBotName {
		public string id;

		public BotNamesM(string id, string name) {
			this.id = id;
			this.name = name;
		}
	}
}
