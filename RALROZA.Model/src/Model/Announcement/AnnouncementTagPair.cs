using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// Ties a stored tag to its announcement.
    /// </summary>
    public class AnnouncementTagPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public long AnnouncementId { get; set; }

        public long TagId { get; set; }
    }
}
