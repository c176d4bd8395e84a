/*
 * Response carrying a status, protocol id, session reference, a pre-user reference, and a user
 * name and password as plain strings, each under a protobuf-net wire tag.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequPreUserR : IRequestPreUserResponse
    {
        public RequPreUserR() { }
        /// <summary>
        /// Assigns every argument to the property of the same name. Nothing is checked, so null
        /// strings are kept.
        /// </summary>
        public RequPreUserR(StatusCode status, int protocolId, System.Guid sessionRef, System.Guid preUserRef, string userName, string password) 
        {
          Status = status;
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          PreUserRef = preUserRef;
          UserName = userName;
          Password = password;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public System.Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public System.Guid PreUserRef { get; set; }
        [ProtoMember(5)]
        public string UserName { get; set; }
        [ProtoMember(6)]
        public string Password { get; set; }

    }
}
