// Stand-in for ExitGames.Client.Photon.Hashtable: the property table of Photon's client library,
// a dictionary whose indexer answers null for a missing key instead of throwing.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		internal Hashtable(IDictionary<object, object> source) : base(source)
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set
			{
				base[key] = value;
			}
		}

		/// <summary>Copies the entries of changes in; a null value removes its key, as Photon does for properties.</summary>
		internal void MergeProperties(Hashtable changes)
		{
			if (changes == null) return;
			foreach (KeyValuePair<object, object> entry in changes)
			{
				if (entry.Value == null) Remove(entry.Key);
				else base[entry.Key] = entry.Value;
			}
		}
	}
}
