/*
 * Request identified only by a protocol id and a transaction reference, with no session reference,
 * serialized by protobuf-net under tags 1 and 2.
 */
using System;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequTransactionDetails : IRequestTransactionDetails, ITerminalRequest
    {
        public RequTransactionDetails() { }

      /// <summary>
      /// Copies both values from any IRequestTransactionDetails implementation into this
      /// serializable type.
      /// </summary>
      public RequTransactionDetails(IRequestTransactionDetails requestTransDetails)
      {
        this.ProtocolId = requestTransDetails.ProtocolId;
        this.TransactionRef = requestTransDetails.TransactionRef;
      }

      public RequTransactionDetails(int protocolId, Guid transactionRef)
      {
        ProtocolId = protocolId;
        TransactionRef = transactionRef;
      }

      [ProtoMember(1)]
      public int ProtocolId { get; set; }

      [ProtoMember(2)]
      public Guid TransactionRef { get; set; }
    }
}
