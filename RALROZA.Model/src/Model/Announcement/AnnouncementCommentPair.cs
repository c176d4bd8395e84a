using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// Ties a stored comment to its announcement.
    /// </summary>
    public class AnnouncementCommentPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public long AnnouncementId { get; set; }

        public long CommentId { get; set; }
    }
}
