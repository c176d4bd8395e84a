/*
 * Response with a status, protocol id, a user reference, and master code, product code and user
 * name strings, each under its own protobuf-net tag.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;


namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequTransactionDetailsR : IRequestTransactionDetailsResponse
    {
        public RequTransactionDetailsR() { }
        /// <summary>
        /// Carries no session or transaction reference; the reply identifies a user through
        /// userRef.
        /// </summary>
        public RequTransactionDetailsR(StatusCode status, int protocolId, System.Guid userRef, string masterCode, string productCode, string userName) 
        {
          Status = status;
          ProtocolId = protocolId;
          UserRef = userRef;
          MasterCode = masterCode;
          ProductCode = productCode;
          UserName = userName;
        }

      [ProtoMember(1)]
      public StatusCode Status { get; set; }
      [ProtoMember(2)]
      public int ProtocolId { get; set; }
      [ProtoMember(3)]
      public System.Guid UserRef { get; set; }
      [ProtoMember(4)]
      public string MasterCode { get; set; }
      [ProtoMember(5)]
      public string ProductCode { get; set; }
      [ProtoMember(6)]
      public string UserName { get; set; }
    }
}
