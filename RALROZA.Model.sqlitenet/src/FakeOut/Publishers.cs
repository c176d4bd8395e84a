/*
 * Row type for a publisher whose Guid is stored as text in publisherRef; PublisherRef converts it
 * on every access.
 */
using SQLite;

namespace RALROZA.Model.sqlitenet.FakeOut
{
    public class Publishers
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public Guid PublisherRef
        {
            get { return Guid.Parse(publisherRef); }
            set { publisherRef = value.ToString(); }
        }
        public string publisherRef { get; set; } = null!;

        public string Name { get; set; } = null!;

        public Publishers() { }
    }
}
