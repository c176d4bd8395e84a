/*
 * Returns a chunk of rows for a version and range, echoing the request's ids, range and table
 * selection and adding an MD5 checksum string. protobuf-net writes the concrete TransportRows list
 * at tag 8, while Rows gives an ICorrelatedIds view and rebuilds the list when it is set.
 * Disposing the response disposes every non-null row in TransportRows. The finalizer path does
 * nothing, because Dispose(false) skips that loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequChR : IDisposable, IRequestChunkResponse
    {
        public void Dispose()
        {
            Dispose(true);
        }

        ~RequChR()
        {
            Dispose(false);
        }

        /// <summary>
        /// Rows are disposed only when called from Dispose(), since during finalization the row
        /// objects may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var x in TransportRows)
                {
                    if (x != null)
                    {
                        x.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Starts with an empty list so that Dispose and Rows work on an instance that receives no
        /// rows.
        /// </summary>
        public RequChR()
        {
            TransportRows = new List<CorrelatedIds>();
        }

        public RequChR(IRequestChunkResponse requestChunkResponse)
        {
            Status = requestChunkResponse.Status;
            ProtocolId = requestChunkResponse.ProtocolId;
            VersionRef = requestChunkResponse.VersionRef;
            StartRange = requestChunkResponse.StartRange;
            EndRange = requestChunkResponse.EndRange;
            SessionRef = requestChunkResponse.SessionRef;
            TableIds = requestChunkResponse.TableIds;
            // Rows that are not CorrelatedIds are dropped; the list is new, but each row object is
            // shared with the source.
            TransportRows = requestChunkResponse.Rows.OfType<CorrelatedIds>().ToList();
            MD5Checksum = requestChunkResponse.MD5Checksum;
        }

        public RequChR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, int startRange, int endRange, TableRef tableIds, IEnumerable<ICorrelatedIds> rows, string checksum)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            StartRange = startRange;
            EndRange = endRange;
            TableIds = tableIds;
            // Goes through the Rows setter, so a null set becomes an empty list.
            Rows = rows;
            MD5Checksum = checksum;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }

        [ProtoMember(5)]
        public int StartRange { get; set; }

        [ProtoMember(6)]
        public int EndRange { get; set; }

        [ProtoMember(7)]
        public TableRef TableIds { get; set; }

        [ProtoMember(8)]
        public List<CorrelatedIds> TransportRows { get; set; }

        [ProtoMember(9)]
        public string MD5Checksum { get; set; }

        public IEnumerable<ICorrelatedIds> Rows
        {
            get
            {
                // Replaces a null list on read, so callers never enumerate null.
                if (TransportRows == null)
                {
                    TransportRows = new List<CorrelatedIds>();
                }
                return TransportRows.OfType<ICorrelatedIds>();
            }
            set
            {
                if (value == null)
                {
                    TransportRows = new List<CorrelatedIds>();
                }
                else
                {
                    TransportRows = value.OfType<CorrelatedIds>().ToList();
                }

            }
        }
    }
}
