using RALROZA.Utility.Enums;
using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// One setting of the announcements (e.g. the time of the last download), one row per key.
    /// </summary>
    public class AnnouncementConfig
    {
        [PrimaryKey]
        public AnnouncementConfigKey Key { get; set; }

        public string Value { get; set; }
    }
}
