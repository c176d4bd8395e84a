/*
 * Protobuf response to a log upload, carrying a StatusCode plus the protocol id and session
 * reference of the request.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutLogR : IPutLogResponse
    {
        #region Factories, Constructors

        public PutLogR()
        {
        }

        /// <summary>
        /// Copies status, protocol id and session reference from any IPutLogResponse so the values
        /// can be serialized.
        /// </summary>
        public PutLogR(IPutLogResponse putActivityResponse)
        {
            Status = putActivityResponse.Status;
            ProtocolId = putActivityResponse.ProtocolId;
            SessionRef = putActivityResponse.SessionRef;
        }


        public PutLogR(
            StatusCode status, Int32 protocolId, Guid sessionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
        }




        #endregion

        #region Properties
        /// <summary>
        /// Tags 1 to 3 define the wire format shared with whatever reads this response.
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
