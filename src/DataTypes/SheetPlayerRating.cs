namespace DataTypes {
	/// <summary>
	/// Rank levels, lowest first; rank is the adults' threshold and childRank the children's. The
	/// server replaces the adults' thresholds when a session starts.
	/// </summary>
	public class SheetPlayerRating : Sheet<DPlayerRating> {
		public override void Init() {
			SetRows(r => r.id,
				Rating("rating1", 0, 0, DPlayerRating.eMedal.bronze),
				Rating("rating2", 100, 50, DPlayerRating.eMedal.bronze),
				Rating("rating3", 300, 150, DPlayerRating.eMedal.silver),
				Rating("rating4", 700, 350, DPlayerRating.eMedal.silver),
				Rating("rating5", 1500, 750, DPlayerRating.eMedal.gold),
				Rating("rating6", 3000, 1500, DPlayerRating.eMedal.gold));
		}

		static DPlayerRating Rating(string id, int rank, int childRank, DPlayerRating.eMedal medal) {
			DPlayerRating r = new DPlayerRating();
			r.id = id;
			r.rank = rank;
			r.childRank = childRank;
			r.medal = medal;
			return r;
		}
	}
}
