/*
 * Pairs an id string with the inherited name field, set together or left unset.
 */
namespace DataTypes
{
    public class BotNamesSur : DBotName
    {
        public string id;

        public BotNamesSur(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Leaves id null for callers that assign fields later.
        /// </summary>
        public BotNamesSur()
        {
            
        }
    }
}
