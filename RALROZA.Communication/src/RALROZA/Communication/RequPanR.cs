/*
 * Mirrors RequPan's fields and adds a status code and a raw byte payload in Data, all in a
 * protobuf-net contract.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequPanR : IRequestPanTitleResponse
    {

        public RequPanR() { }
        /// <summary>
        /// The tags differ from RequPan's: Status is tag 1 here, so SessionRef is tag 3 and
        /// TitleRef tag 4.
        /// </summary>
        public RequPanR(StatusCode status, int protocolId, System.Guid sessionRef, System.Guid titleRef, TableRef tableIds, byte[] data) 
        {
          Status = status;
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          TitleRef = titleRef;
          TableIds = tableIds;
          Data = data;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public System.Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public System.Guid TitleRef { get; set; }
        [ProtoMember(5)]
        public TableRef TableIds { get; set; }
        /// <summary>
        /// Data keeps whatever array is passed, including null; no copy is taken.
        /// </summary>
        [ProtoMember(6)]
        public byte[] Data { get; set; }
    }


}
