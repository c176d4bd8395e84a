using System;
using SQLite;

namespace Model.Configuration
{
    /// <summary>
    /// A version a user may see in the library, stored per user: the Guids are kept as text columns.
    /// </summary>
    public class AvailableVersion
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int UserId { get; set; }

        public int PublisherId { get; set; }

        public int TitleId { get; set; }

        public bool IsDownloaded { get; set; }

        public string Location { get; set; }

        public byte[] MetaData { get; set; }

        public short VersionStatus { get; set; }

        public string MoreInfo { get; set; }

        public string versionRef { get; set; }

        [Ignore]
        public Guid VersionRef
        {
            get { return Guid.Parse(versionRef); }
            set { versionRef = value.ToString(); }
        }

        public string titleRef { get; set; }

        [Ignore]
        public Guid TitleRef
        {
            get { return Guid.Parse(titleRef); }
            set { titleRef = value.ToString(); }
        }

        public string publisherRef { get; set; }

        [Ignore]
        public Guid PublisherRef
        {
            get { return Guid.Parse(publisherRef); }
            set { publisherRef = value.ToString(); }
        }
    }
}
