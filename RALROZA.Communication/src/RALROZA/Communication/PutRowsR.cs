/*
 * Protobuf response to a rows upload, returning a StatusCode with the protocol id, session and
 * version references, table reference and the affected row ids.
 */
using System;
using System.Collections.Generic;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutRowsR : IPutRowsResponse
    {
        #region Factories, Constructors

        public PutRowsR()
        {
        }

        /// <summary>
        /// Copies every field. RowIds is assigned by reference, so this object and the source share
        /// one sequence rather than holding a copy.
        /// </summary>
        public PutRowsR(IPutRowsResponse requestRowsResponse)
        {
            Status = requestRowsResponse.Status;
            ProtocolId = requestRowsResponse.ProtocolId;
            VersionRef = requestRowsResponse.VersionRef;
            SessionRef = requestRowsResponse.SessionRef;
            TableIds = requestRowsResponse.TableIds;
            RowIds = requestRowsResponse.RowIds;
        }

        /// <summary>
        /// rowIds is stored as given, including null; unlike PutRows, no setter substitutes an
        /// empty list.
        /// </summary>
        public PutRowsR(StatusCode status, Int32 protocolId, Guid sessionRef,
            Guid versionRef,
            IEnumerable<Int32> rowIds,
            TableRef tableIds)
        {
            Status = status; ProtocolId = protocolId;
            SessionRef = sessionRef; VersionRef = versionRef;
            RowIds = rowIds; TableIds = tableIds;
        }




        #endregion

        #region Properties
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        /// <summary>Transport Session</summary>
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }

        /// <summary>
        /// Declared as IEnumerable&lt;Int32&gt;, so a lazily evaluated sequence passed in is
        /// enumerated again each time it is read, including during serialization.
        /// </summary>
        [ProtoMember(5)]
        public IEnumerable<Int32> RowIds { get; set; }

        [ProtoMember(6)]
        public TableRef TableIds { get; set; }

        #endregion
    }
}
