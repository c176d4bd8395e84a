/*
 * A sqlite-net row keyed by Id that records a MaxRow count and a Resolved flag, with every member
 * marked Preserve.
 */
#pragma warning disable CS1591
using RALROZA.Common;
using RALROZA.Model.Interfaces;
using SQLite;

namespace RALROZA.Model.sqlitenet.ComPipeline
{
    public class BookInfoTable
    {
        public BookInfoTable() {}

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }
        [Preserve]
        public int MaxRow { get; set; }
        [Preserve]
        public bool Resolved { get; set; }
    }
}
#pragma warning restore CS1591
