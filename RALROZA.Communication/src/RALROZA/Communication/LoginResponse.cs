/*
 * Protobuf reply to a login, carrying a StatusCode, the protocol id and session Guid, the user's
 * Guid and a long notification value. It is built from explicit values or copied from another
 * ILoginResponse.
 */
using System;
using Common.Communication;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class LoginResponse : ILoginResponse
    {
        public LoginResponse()
        {

        }
        public LoginResponse(ILoginResponse loginResponse)
        {
            this.Status = loginResponse.Status;
            this.SessionRef = loginResponse.SessionRef;
            this.ProtocolId = loginResponse.ProtocolId;
            this.UserRef = loginResponse.UserRef;
            this.Notification = loginResponse.Notification;
        }

        /// <summary>
        /// Parameters follow tag order from Status (tag 1) to Notification (tag 5). sessionRef
        /// precedes userRef and both are Guids, so swapping them still compiles without any
        /// warning.
        /// </summary>
        public LoginResponse(StatusCode status, Int32 protocolId, Guid sessionRef, Guid userRef, Int64 notification)
        {
            this.Status = status;
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.UserRef = userRef;
            this.Notification = notification;
        }


        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid UserRef { get; set; }

        [ProtoMember(5)]
        public long Notification { get; set; }
    }

}
