/*
 * Reply to a transaction reference request, serialized by protobuf-net with Status, ProtocolId and
 * TransactionRef under tags 1 to 3. It can be built empty for the serializer, copied from any
 * IRequestTransactionRefResponse, or filled from the three values.
 */
using System;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequTransactionRefR : IRequestTransactionRefResponse
	{
		public RequTransactionRefR()
		{
		}
		public RequTransactionRefR(IRequestTransactionRefResponse requTransactionRefResponse)
		{
			Status = requTransactionRefResponse.Status;
			ProtocolId = requTransactionRefResponse.ProtocolId;
			TransactionRef = requTransactionRefResponse.TransactionRef;
		}
		public RequTransactionRefR(StatusCode status, int protocolId, Guid transactionRef)
		{
			Status = status;
			ProtocolId = protocolId;
			TransactionRef = transactionRef;
		}

		#region IRequestTransactionRefResponse Members

		/// <summary>
		/// The tag numbers are the wire identity of each value; renumbering them breaks reading by
		/// peers that use the old layout.
		/// </summary>
		[ProtoMember(1)]
		public StatusCode Status
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public Guid TransactionRef
		{
			get;
			set;
		}
		#endregion
	}
}
