namespace DataTypes {
	/// <summary>
	/// Debug states; the running program reads none, so the table is empty.
	/// </summary>
	public class SheetDebugStates : Sheet<DebugStates> {
		public override void Init() {
			SetRows(d => d.id);
		}
	}
}
