using System;

namespace RALROZA.Model
{
    /// <summary>
    /// A store transaction not yet confirmed to the server, with the session it was made in.
    /// </summary>
    public interface IIncompleteTransactionRecord
    {
        string TransactionId { get; set; }

        Guid SessionGuid { get; set; }
    }
}
