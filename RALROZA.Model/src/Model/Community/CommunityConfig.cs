/*
 * One setting of a book's community database: a key, its value as text, and optionally the version
 * it belongs to (null: all versions). Rows are read by key (and version) and updated in place.
 */
using RALROZA.Model.Interfaces.Community;
using RALROZA.Utility.Enums;
using SQLite;

namespace Model.Community
{
    public class CommunityConfig : ICommunityConfig
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public CommunityConfigKey Key { get; set; }

        public string Value { get; set; }

        public int? VersionId { get; set; }
    }
}
