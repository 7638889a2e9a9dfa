/*
 * A news entry with an id, category and text in five languages, kept in inherited fields.
 */
using UnityEngine;


namespace DataTypes
{
	public class News : DNews
	{
		public News() : base ()
		{
		
		}
		
		
		/// <summary>
		/// Stores each argument as given, with no null checks.
		/// </summary>
		public News(string id, string category, string en, string de, string fr, string es, string it)
		{
			this.id = id;
			this.category = category;
			this.en = en;
			this.de = de;
			this.fr = fr;
			this.es = es;
			this.it = it;
		}
		
	}
}
