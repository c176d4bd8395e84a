/*
 * Protobuf terminal request that uploads rows of correlated ids for a table, plus a separate list
 * of integer row ids, for a given version and session. Both collections are stored as concrete
 * lists for serialization and exposed as sequences through RowIds and Rows. Their setters turn
 * null into an empty list and otherwise copy the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutRows : IPutRows, ITerminalRequest
    {
        #region Factories, Constructors

        /// <summary>
        /// Used when deserializing. Both lists are created up front so the getters have lists to
        /// enumerate even when the wire holds no elements for tags 4 or 5.
        /// </summary>
        public PutRows()
        {
            TransportRows = new List<CorrelatedIds>();
            TransportRowIds = new List<Int32>();
        }

        public PutRows(IPutRows loadRows)
        {
            ProtocolId = loadRows.ProtocolId;
            VersionRef = loadRows.VersionRef;
            SessionRef = loadRows.SessionRef;
            TableIds = loadRows.TableIds;

            // OfType<Int32> on an Int32 sequence passes every element, so this line is a plain
            // copy. The rows line below drops any element that is not a CorrelatedIds.
            TransportRowIds = loadRows.RowIds.OfType<Int32>().ToList();
            TransportRows = loadRows.Rows.OfType<CorrelatedIds>().ToList();
        }


        public PutRows(Int32 protocolId, Guid versionRef, Guid sessionRef,
            IEnumerable<Int32> rowIds, IEnumerable<ICorrelatedIds> rows, TableRef tableIds)
        {
            ProtocolId = protocolId; VersionRef = versionRef;
            SessionRef = sessionRef; TableIds = tableIds;

            // Both assignments go through the setters, so null arguments become empty lists.
            RowIds = rowIds;
            Rows = rows;
        }



        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        /// <summary>Transport Version</summary>
        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }


        /// <summary>
        /// The list is private but still tagged, so protobuf-net serializes it while callers reach
        /// the ids only through RowIds.
        /// </summary>
        [ProtoMember(4)]
        private List<Int32> TransportRowIds { get; set; }
        public IEnumerable<Int32> RowIds
        {
            get { return TransportRowIds.OfType<Int32>(); }
            set
            {
                if (value == null)
                    TransportRowIds = new List<Int32>();
                else
                    TransportRowIds = value.OfType<Int32>().ToList();
            }
        }
        [ProtoMember(5)]
        public List<CorrelatedIds> TransportRows { get; set; }
        /// <summary>
        /// Follows the same pattern as RowIds: the getter reads the current list lazily and the
        /// setter copies, keeping only CorrelatedIds instances. For example, a two-item input with
        /// one null yields one stored row.
        /// </summary>
        public IEnumerable<ICorrelatedIds> Rows
        {
            get { return TransportRows.OfType<ICorrelatedIds>(); }
            set
            {
                if (value == null)
                    TransportRows = new List<CorrelatedIds>();
                else
                    TransportRows = value.OfType<CorrelatedIds>().ToList();
            }
        }

        [ProtoMember(6)]
        public TableRef TableIds { get; set; }

        #endregion
    }
}
