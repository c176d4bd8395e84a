/*
 * Protobuf response to an operation report, returning a StatusCode together with the protocol id
 * and session reference.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutOpR : IPutOperationResponse
    {
        #region Factories, Constructors

        public PutOpR()
        {
        }

        /// <summary>
        /// Copies status, protocol id and session reference from any IPutOperationResponse.
        /// </summary>
        public PutOpR(IPutOperationResponse putOperationResponse)
        {
            Status = putOperationResponse.Status;
            ProtocolId = putOperationResponse.ProtocolId;
            SessionRef = putOperationResponse.SessionRef;
        }

        public PutOpR(StatusCode status, Int32 protocolId, Guid sessionRef)
        {
            Status = status; ProtocolId = protocolId;
            SessionRef = sessionRef;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Wire tags are 1 for status, 2 for protocol id and 3 for session reference; keep them
        /// stable so peers stay compatible.
        /// </summary>
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }


        #endregion
    }
}
