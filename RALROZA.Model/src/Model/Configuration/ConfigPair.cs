using Common.Utility;
using SQLite;

namespace Model.Configuration
{
    /// <summary>
    /// A stored value of the configuration, keyed by its type and a user (-1 for the whole app).
    /// </summary>
    public class ConfigPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public ConfigPairType Type { get; set; }

        public int UserId { get; set; }

        public string Value { get; set; }
    }
}
