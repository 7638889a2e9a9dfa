namespace DataTypes {
	/// <summary>
	/// A named debug state. Nothing in the running program reads one, so the table holds none.
	/// </summary>
	public class DebugStates {
		public string id;
	}
}
