/*
 * Row type for a title, linked to a publisher both by PublisherId and by a Guid stored as text;
 * the splash images are stored as byte arrays.
 */
using SQLite;

namespace RALROZA.Model.sqlitenet.FakeOut
{
    public class Titles
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PublisherId { get; set; }

        [Ignore]
        public Guid TitleRef
        {
            // Guid.Parse runs on every read and throws when titleRef is unset or is not a Guid.
            // Only the string column is stored.
            get { return Guid.Parse(titleRef); }
            set { titleRef = value.ToString(); }
        }
        public string titleRef { get; set; } = null!;

        public byte[] SplashpagePortrait { get; set; } = null!;

        public byte[] SplashpageLandscape { get; set; } = null!;

        public string ProductCode { get; set; } = null!;

        public string MasterCode { get; set; } = null!;

        public string publisherRef { get; set; } = null!;

        public string TitleName { get; set; } = null!;

        [Ignore]
        public Guid PublisherRef
        {
            get { return Guid.Parse(publisherRef); }
            set { publisherRef = value.ToString(); }
        }

        public Titles() { }
    }
}
