/*
 * Builds an automatic offer record by copying constructor arguments into members inherited from
 * DAutoOffer, keeping separate games-played arrays, percentages and IAP ids for Apple and Google.
 */
namespace DataTypes {
    public class AutoOffers : DAutoOffer {
        public AutoOffers() { }

        /// <summary>
        /// Each argument is assigned to the member of the same name, with no checks or conversion.
        /// </summary>
        public AutoOffers(string id, int[] gamesPlayedApple, int[] gamesPlayedGoogle, int percentageApple, int percentageGoogle, int duration, string title, string description, string iapApple, string iapGoogle) {
            this.id = id;
            this.gamesPlayedApple = gamesPlayedApple;
            this.gamesPlayedGoogle = gamesPlayedGoogle;
            this.percentageApple = percentageApple;
            this.percentageGoogle = percentageGoogle;
            this.duration = duration;
            this.title = title;
            this.description = description;
            this.iapApple = iapApple;
            this.iapGoogle = iapGoogle;
        }
    }
}
