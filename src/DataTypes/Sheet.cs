using System;
using System.Collections;
using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// The rows of one data table in sheet order, looked up by position or by id. Each table names
	/// its rows as fields, fills them in Init through the row type's constructor and lists them
	/// with SetRows. An unknown id throws, as a dictionary lookup does.
	/// </summary>
	public abstract class Sheet<T> : IEnumerable<T> where T : class {
		T[] rows = new T[0];
		Dictionary<string, T> byId = new Dictionary<string, T>();

		public abstract void Init();

		/// <summary>
		/// Fills the table again and then calls onLoaded, which may be null.
		/// </summary>
		public void Reload(Action onLoaded) {
			Init();
			if (onLoaded != null) onLoaded();
		}

		protected void SetRows(Func<T, string> idOf, params T[] rows) {
			this.rows = rows;
			byId = new Dictionary<string, T>();
			foreach (T row in rows) {
				string id = idOf(row);
				if (id != null && !byId.ContainsKey(id)) byId.Add(id, row);
			}
		}

		public int Length { get { return rows.Length; } }

		public T this[int index] { get { return rows[index]; } }

		public T this[string id] { get { return byId[id]; } }

		public T[] ToArray() { return (T[])rows.Clone(); }

		public T Random() { return rows[UnityEngine.Random.Range(0, rows.Length)]; }

		public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)rows).GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return rows.GetEnumerator(); }
	}
}
