/*
 * Protobuf response to a title submission, returning a StatusCode, the protocol id, the session
 * reference and the TitleRef Guid.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    /// <summary>
    /// The class implements the request and response pattern interfaces as well as
    /// ITerminalRequest, so an instance can be passed wherever any of them is expected.
    /// </summary>
    [ProtoContract()]
    public class PutTitleR : IPutTitleResponse, IResponsePattern, IRequestPattern, ITerminalRequest
    {
        #region Factories, Constructors

        public PutTitleR()
        {
        }


        /// <summary>
        /// Sets all four fields in tag order.
        /// </summary>
        public PutTitleR(StatusCode status, Int32 protocolId, Guid sessionRef,
            Guid titleRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            TitleRef = titleRef;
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
        public Guid TitleRef { get; set; }

        #endregion
    }
}
