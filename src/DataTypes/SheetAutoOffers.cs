namespace DataTypes {
	/// <summary>
	/// Premium offers by games played, lowest threshold first; each offer has one threshold and
	/// lasts duration seconds.
	/// </summary>
	public class SheetAutoOffers : Sheet<AutoOffers> {
		public override void Init() {
			SetRows(o => o.id,
				Offer("autoOffer20", 3, 20, "premiumOffer20"),
				Offer("autoOffer35", 10, 35, "premiumOffer35"),
				Offer("autoOffer50", 25, 50, "premiumOffer50"));
		}

		static AutoOffers Offer(string id, int gamesPlayed, int percentage, string iap) {
			return new AutoOffers(id, new int[] { gamesPlayed }, new int[] { gamesPlayed }, percentage, percentage, 3600,
				"autoOffer_title", "autoOffer_description", iap, iap);
		}
	}
}
