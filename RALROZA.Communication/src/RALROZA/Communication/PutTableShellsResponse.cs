/*
 * Protobuf response to a table-shell upload, returning a StatusCode together with the protocol id,
 * session and version references.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutTableShellsResponse : IPutTableShellsResponse
    {
        #region Factories, Constructors

        public PutTableShellsResponse()
        {
        }



        /// <summary>
        /// Sets all four fields in tag order, from Status (tag 1) to VersionRef (tag 4).
        /// </summary>
        public PutTableShellsResponse(
            StatusCode status, Int32 protocolId,
            Guid sessionRef, Guid versionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
        }


        #endregion

        #region Properties
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }


        #endregion
    }
}
