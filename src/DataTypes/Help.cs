/*
 * Help adds only constructors to DTranslation, filling its inherited string fields.
 */
using UnityEngine;

namespace DataTypes {
	public class Help : DTranslation {

		public Help() {}
		public Help(string id, string en, string de, string fr , string es, string it) {
			// Each argument is stored in the field of the same name.
			this.id = id; this.en = en; this.de = de; this.fr = fr; this.es=es; this.it=it;
		}
		
	}
}
