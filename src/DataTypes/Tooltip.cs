namespace DataTypes {
	/// <summary>
	/// One help tooltip text. Fields id, en, de, fr, es, it come from DTranslation. Not the Tooltip
	/// component, which only names a row of this kind by its id.
	/// </summary>
	public class Tooltip : DTranslation {

		public Tooltip() {}

		public Tooltip(string id, string en, string de, string fr, string es, string it) {
			this.id = id; this.en = en; this.de = de; this.fr = fr; this.es = es; this.it = it;
		}
	}
}
