/*
 * Holds an id plus en, de, fr, es and it strings, copied unchanged into DTranslation members.
 */
namespace DataTypes {
    public class Copy : DTranslation {
        public Copy() { }

        public Copy(string id, string en, string de, string fr, string es, string it) {
            this.id = id;
            this.en = en;
            this.de = de;
            this.fr = fr;
            this.es = es;
            this.it = it;
        }
    }
}
