using System;
using SQLite;

namespace Model.Configuration
{
    /// <summary>
    /// When the titles of a publisher were last fetched for a user.
    /// </summary>
    public class AvailablePublisherSync
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int UserId { get; set; }

        public Guid PublisherRef { get; set; }

        public DateTime LastSync { get; set; }
    }
}
