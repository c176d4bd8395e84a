/*
 * Defines a vocabulary term row for SQLite-net: an integer key and an indexed text value of up to
 * 256 characters, built from raw values, a key/value pair or an ITermData. Static bounds split the
 * positive key space into three adjacent ranges for content terms, synced user terms and unsynced
 * terms.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;
using SQLite;
using System.Text;

namespace RALROZA.Model.sqlitenet.UserContent
{
    public class UserTerm : PairedString, ITerm 
    {
        public static int DefaultId = 0;
        /// <summary>
        /// The ranges are contiguous and do not overlap: 1 to 268435455, then 268435456 to
        /// 536870911, then 536870912 to 1073741823. DefaultId 0 lies below all of them.
        /// </summary>
        public static int ContentTermFloorId = (int)Math.Pow(2, 0);
        public static int ContentTermCeilingId = (int)Math.Pow(2, 28) - 1;
        public static int SyncedUserContentTermFloorId = (int)Math.Pow(2, 28);
        public static int SyncedUserContentTermCeilingId = (int)Math.Pow(2, 29) - 1;
        public static int UnsyncedContentTermFloorId = (int)Math.Pow(2, 29);
        public static int UnsyncedContentTermCeilingId = (int)Math.Pow(2, 30) - 1;

        public void Dispose()
        {
            Dispose(true);
        }

        ~UserTerm()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        public static UserTerm KeyValuePairToTerm(KeyValuePair<int, string> item)
        {
             return new UserTerm(item.Key, item.Value);
        }
        
        public UserTerm(int id, string content) : base(id, content)
        {
        }

        public UserTerm() : this(DefaultId, null) { }

        public UserTerm( ITermData data ) : base(data.Id, data.Value) 
        {
        }

        [PreserveAttribute]
        [PrimaryKey]  
        public override int Id { get; set; }

        [PreserveAttribute]
        [MaxLength(256)]
        [Indexed]
        public override string Value { get; set;  }

        public void AppendToStringBuilder(StringBuilder sb)
        {
        }
    }
}
