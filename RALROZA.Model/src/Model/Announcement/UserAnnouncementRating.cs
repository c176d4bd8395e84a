using System;
using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// Records that a user has rated an announcement, so that a user rates each announcement once.
    /// </summary>
    public class UserAnnouncementRating
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string UserUID { get; set; }

        [Indexed]
        public Guid AnnouncementRef { get; set; }
    }
}
