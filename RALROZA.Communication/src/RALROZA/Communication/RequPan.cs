/*
 * Request keyed by a title reference and a session, naming tables through a TableRef, and
 * serialized by protobuf-net under tags 1 to 4.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequPan :IRequestPanTitle, ITerminalRequest
    {
        public RequPan() { }

        public RequPan(int protocolId, Guid titleRef, Guid sessionRef, TableRef tableIds)
        {
          ProtocolId = protocolId;
          TitleRef = titleRef;
          SessionRef = sessionRef;
          TableIds = tableIds;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public Guid TitleRef { get; set; }
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        /// <summary>
        /// TableRef must itself be serializable by protobuf-net for this member to be written.
        /// </summary>
        [ProtoMember(4)]
        public TableRef TableIds { get; set; }
    }



}
