using UnityEngine;

namespace DataTypes {
	/// <summary>
	/// The map packs, classic first. Classic is free; the other packs are sold through the iap row
	/// they name and keep no map data here, since a pack that is not bought is never played.
	/// </summary>
	public class SheetPacks : Sheet<Packs> {
		public Packs classic;
		public Packs france;
		public Packs pirate;
		public Packs doom;

		public override void Init() {
			string[] cardSprites = new string[] { "cardInfantry", "cardCavalry", "cardArtillery" };
			int[] cardBonus = new int[] { 4, 6, 8, 10, 12, 15, 20, 25, 30, 35, 40, 45, 50, 55, 60 };
			string continentNames = "North America\nSouth America\nEurope\nAfrica\nAsia\nAustralia";

			classic = new Packs("classic", DPack.ePack.classic, new Color(0.11f, 0.31f, 0.47f), new Color(0.06f, 0.18f, 0.29f), string.Empty,
				Packs.ePackDefault.classic, string.Empty,
				"mapPack_name_classic", "mapPack_desc_classic", "mapPack_continent_classic", string.Empty,
				continentNames, continentNames, continentNames, continentNames, continentNames,
				"true\ntrue\ntrue\ntrue\ntrue\ntrue",
				string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
				"Alaska=0\nNorthwest Territory=1\nGreenland=2\nAlberta=0\nOntario=1\nQuebec=2\n" +
				"Western United States=0\nEastern United States=1\nCentral America=2\n" +
				"Venezuela=0\nPeru=1\nBrazil=2\nArgentina=0\n" +
				"Iceland=1\nScandinavia=2\nUkraine=0\nGreat Britain=1\nNorthern Europe=2\nWestern Europe=0\nSouthern Europe=1\n" +
				"North Africa=2\nEgypt=0\nEast Africa=1\nCongo=2\nSouth Africa=0\nMadagascar=1\n" +
				"Ural=2\nSiberia=0\nYakutsk=1\nKamchatka=2\nIrkutsk=0\nMongolia=1\nJapan=2\nAfghanistan=0\nChina=1\nMiddle East=2\nIndia=0\nSiam=1\n" +
				"Indonesia=2\nNew Guinea=0\nWestern Australia=1\nEastern Australia=2",
				cardSprites, cardBonus, string.Empty);
			france = Sold("france", DPack.ePack.france, new Color(0.25f, 0.22f, 0.45f), new Color(0.15f, 0.13f, 0.27f), Packs.ePackDefault.classic, "packFrance", cardSprites, cardBonus);
			pirate = Sold("pirate", DPack.ePack.pirate, new Color(0.09f, 0.36f, 0.42f), new Color(0.05f, 0.22f, 0.25f), Packs.ePackDefault.pirate, "packPirate", cardSprites, cardBonus);
			// ePack has no value of its own for this pack; winter is otherwise unused, so the pack's
			// avatars and purchase look-up stay apart from the others.
			doom = Sold("doom", DPack.ePack.winter, new Color(0.32f, 0.1f, 0.1f), new Color(0.19f, 0.06f, 0.06f), Packs.ePackDefault.classic, "packDoom", cardSprites, cardBonus);

			SetRows(p => p.id, classic, france, pirate, doom);
		}

		static Packs Sold(string id, DPack.ePack pack, Color bgColor, Color colorCamera, Packs.ePackDefault packDefault, string iap, string[] cardSprites, int[] cardBonus) {
			return new Packs(id, pack, bgColor, colorCamera, string.Empty,
				packDefault, iap,
				"mapPack_name_" + id, "mapPack_desc_" + id, "mapPack_continent_" + id, string.Empty,
				string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
				string.Empty,
				string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
				string.Empty,
				cardSprites, cardBonus, string.Empty);
		}
	}
}
