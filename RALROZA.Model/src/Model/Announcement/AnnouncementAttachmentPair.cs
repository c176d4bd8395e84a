using System;
using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// Ties a stored attachment to its announcement.
    /// </summary>
    public class AnnouncementAttachmentPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public Guid AnnouncementRef { get; set; }

        public Guid AttachmentRef { get; set; }
    }
}
