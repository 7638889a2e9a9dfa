/*
 * Describes one map pack as a plain record. It holds colours, an asset path, a purchase key,
 * display text, continent and card settings, plus continent texts in a base form and German,
 * French, Spanish and Italian variants. Everything is set through public fields or the long
 * constructor. Packs derives from DMapPack, and the pack and continentUseCCCenter values are
 * stored in members it inherits.
 */
using UnityEngine;

namespace DataTypes {
	public class Packs : DMapPack {
        /// <summary>
        /// classic is the first member, so it is the value packDefault holds when no other value is
        /// given.
        /// </summary>
        public enum ePackDefault {
            classic,
            classicAdvanced,
            pirate
        };
		public string id;
		public Color bgColor;
		public Color colorCamera;
		public string pathAssets;
        public ePackDefault packDefault;
        public string iap;
        public string displayName, description, copyContinent, continentBonus;
        /// <summary>
        /// The suffixed fields are language variants of the unsuffixed ones. Each continent field
        /// has one base string and four localized ones.
        /// </summary>
        public string continentNames, continentNames_de, continentNames_fr, continentNames_es, continentNames_it;
        public string continents, continents_de, continents_fr, continents_es, continents_it;
        public string cardTypes;
        /// <summary>
        /// These arrays are stored by reference. Changing an element from outside also changes what
        /// this pack holds.
        /// </summary>
        public string[] cardSprites;
        public int[] cardBonus;
        public string links;

        /// <summary>
        /// Leaves every field at its default: strings and arrays null, colours all zero, and
        /// packDefault set to classic.
        /// </summary>
        public Packs() {}
		/// <summary>
		/// The parameters are positional. continentUseCCCenter sits between continentNames_it and
		/// continents, so callers must pass the arguments in exactly this order, or string values
		/// will land in the wrong fields.
		/// </summary>
		public Packs(string id,
					 DPack.ePack pack,
		             Color bgColor,
		             Color colorCamera,
					 string pathAssets,
                     ePackDefault packDefault,
                     string iap,
                     string displayName, string description, string copyContinent, string continentBonus,
                     string continentNames, string continentNames_de, string continentNames_fr, string continentNames_es, string continentNames_it,
                     string continentUseCCCenter,
                     string continents, string continents_de, string continents_fr, string continents_es, string continents_it,
                     string cardTypes,
                     string[] cardSprites,
                     int[] cardBonus,
                     string links) {
			this.id = id;
			this.pack = pack;
			this.bgColor = bgColor;
			this.colorCamera = colorCamera;
			this.pathAssets = pathAssets;
            this.packDefault = packDefault;
            this.iap = iap;
            this.displayName = displayName;
            this.description = description;
            this.copyContinent = copyContinent;
            this.continentBonus = continentBonus;
            this.continentNames = continentNames;
            this.continentNames_de = continentNames_de;
            this.continentNames_fr = continentNames_fr;
            this.continentNames_es = continentNames_es;
            this.continentNames_it = continentNames_it;
            this.continentUseCCCenter = continentUseCCCenter;
            this.continents = continents;
            this.continents_de = continents_de;
            this.continents_fr = continents_fr;
            this.continents_es = continents_es;
            this.continents_it = continents_it;
            this.cardTypes = cardTypes;
            this.cardSprites = cardSprites;
            this.cardBonus = cardBonus;
            this.links = links;
		}
	}
}
