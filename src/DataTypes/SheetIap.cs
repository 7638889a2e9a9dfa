namespace DataTypes {
	/// <summary>
	/// The store's products in store order. Each sold pack has its own product; the premium offers
	/// sell premium at a lower price and mark it bought through their reference.
	/// </summary>
	public class SheetIap : Sheet<Iap> {
		public Iap premium;
		public Iap playStrangers;
		public Iap fakeTvOSAd;

		public override void Init() {
			premium = new Iap("premium", "premium", string.Empty, "premium", "premium", true,
				"iap_premium_title", string.Empty, string.Empty, string.Empty, string.Empty, false);
			playStrangers = new Iap("playStrangers", "playStrangers", string.Empty, "play_strangers", "play_strangers", true,
				"iap_playStrangers_title", "mapPack_name_classic", "iap_playStrangers_description", "classic", string.Empty, false);
			// Not a product: a store page that gets a sku only on tvOS, which StoreScreen sets.
			fakeTvOSAd = new Iap("fakeTvOSAd", "fakeTvOSAd", string.Empty, string.Empty, string.Empty, true,
				"iap_tvosAd_title", string.Empty, "iap_tvosAd_description", string.Empty, string.Empty, false);

			SetRows(i => i.id,
				premium,
				playStrangers,
				Pack("packFrance", "pack_france", "france", false),
				Pack("packPirate", "pack_pirate", "pirate", true),
				Pack("packDoom", "pack_doom", "doom", true),
				fakeTvOSAd,
				PremiumOffer("premiumOffer20", "premium_offer_20"),
				PremiumOffer("premiumOffer35", "premium_offer_35"),
				PremiumOffer("premiumOffer50", "premium_offer_50"));
		}

		static Iap Pack(string id, string sku, string pack, bool showClouds) {
			return new Iap(id, id, string.Empty, sku, sku, true,
				"iap_" + pack + "_title", "iap_" + pack + "_subtitle", "iap_" + pack + "_description", pack, string.Empty, showClouds);
		}

		static Iap PremiumOffer(string id, string sku) {
			return new Iap(id, id, "premium", sku, sku, false,
				"iap_premium_title", string.Empty, string.Empty, string.Empty, string.Empty, false);
		}
	}
}
