using UnityEngine;

namespace DataTypes {
	/// <summary>
	/// Store links; link_Risk is this game's own store page, used to rate it and to update it.
	/// </summary>
	public class SheetMoreGamesLinks : Sheet<MoreGamesLinks> {
		public MoreGamesLinks link_Risk;

		public override void Init() {
			link_Risk = new MoreGamesLinks("link_Risk", "market://details?id=" + Application.bundleIdentifier);

			SetRows(l => l.id, link_Risk);
		}
	}
}
