/*
 * The lazy part of the download pipeline: downloaded rows of one table are packed into the bytes
 * of a rows response, which the sync manager keeps in a file and later writes into the database
 * in one pass (its stitching step reads them back as RequRowsR and calls SetRows/UpdateRows).
 */
using System.IO;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Communication;

namespace RALROZA.Model.sqlitenet.ComPipeline
{
    public sealed partial class ComPipeline
    {
        /// <summary>
        /// Packs the first count rows (all of them when count is not positive) of table into a
        /// serialized RequRowsR; nothing is written to the database here.
        /// </summary>
        public byte[] ExecuteLazyUpdate(TableRef table, IEnumerable<ICorrelatedIds> rows, int count, ITableShell tableShell)
        {
            var selected = rows ?? Enumerable.Empty<ICorrelatedIds>();
            if (count > 0)
            {
                selected = selected.Take(count);
            }
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, new RequRowsR(StatusCode.OK, 0, Guid.Empty, Guid.Empty, tableShell?.TableId ?? table, selected.ToList(), null));
                return ms.ToArray();
            }
        }
    }
}
