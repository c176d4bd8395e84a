/*
 * A sqlite-net row keyed by transaction id that ties a transaction to a session. The session GUID
 * is stored as text in SessionRef.
 */
#pragma warning disable CS1591
using SQLite;
using System;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class IncompleteTransactionRecord : IIncompleteTransactionRecord
    {
        public IncompleteTransactionRecord()
        {
        }

        public IncompleteTransactionRecord(string _transactionId, Guid _sessionGuid)
        {
            this.TransactionId = (_transactionId);
            SessionGuid = _sessionGuid;
        }

        [PrimaryKey]
        public string TransactionId { get; set; }
        public string SessionRef { get; set; }

        [Ignore]
        public Guid SessionGuid
        {
            // Throws while SessionRef is null, which is the case after the parameterless
            // constructor, or when it is not GUID text.
            get
            {
                return Guid.Parse(SessionRef);
            }
            set
            {
                SessionRef = value.ToString();
            }
        }
    }
}
#pragma warning restore CS1591
