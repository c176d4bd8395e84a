using System;
using SQLite;

namespace Model.Announcement
{
    /// <summary>
    /// The score of an announcement of a publisher, as the server counts it plus the ratings given here.
    /// </summary>
    public class AnnouncementScore
    {
        [PrimaryKey]
        public Guid AnnouncementRef { get; set; }

        [Indexed]
        public Guid PublisherRef { get; set; }

        public int Score { get; set; }
    }
}
