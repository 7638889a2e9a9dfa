/*
 * Describes an in-app purchase entry by copying twelve constructor arguments, including separate
 * skuMobile and skuTVOS values and two display flags, into members inherited from DIap.
 */
namespace DataTypes {
    public class Iap : DIap {
        public Iap() { }

        /// <summary>
        /// Each argument goes to the same-named member with no checks, so empty values are stored
        /// as given.
        /// </summary>
        public Iap(string id, string serverID, string reference, string skuMobile, string skuTVOS, bool displayOnStore, string title, string subtitle, string description, string pack, string textureOverride, bool showClouds) {
            this.id = id;
            this.serverID = serverID;
            this.reference = reference;
            this.skuMobile = skuMobile;
            this.skuTVOS = skuTVOS;
            this.displayOnStore = displayOnStore;
            this.title = title;
            this.subtitle = subtitle;
            this.description = description;
            this.pack = pack;
            this.textureOverride = textureOverride;
            this.showClouds = showClouds;
        }
    }
}
