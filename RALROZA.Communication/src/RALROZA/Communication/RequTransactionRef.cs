/*
 * Carries a request for a transaction reference as a protobuf-net message. Its five values travel
 * under field tags 1 to 5, and the non-default constructors fill them either from loose arguments
 * or from any other IRequestTransactionRef.
 */
using System;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequTransactionRef : IRequestTransactionRef, ITerminalRequest
	{
		public RequTransactionRef()
		{
		}
		/// <summary>
		/// Copies the five interface values one by one; a null argument fails on the first read,
		/// before anything is set.
		/// </summary>
		public RequTransactionRef(IRequestTransactionRef putTransactionRef)
		{
			ProtocolId = putTransactionRef.ProtocolId;
			SessionRef = putTransactionRef.SessionRef;
			StoreId = putTransactionRef.StoreId;
			PublisherRef = putTransactionRef.PublisherRef;
			ProductCode = putTransactionRef.ProductCode;
		}
		public RequTransactionRef(int protocolId, Guid sessionRef, int storeId, Guid publisherRef, string productCode)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			StoreId = storeId;
			PublisherRef = publisherRef;
			ProductCode = productCode;
		}

		#region IRequestTransactionRef Members
		[ProtoMember(1)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public Guid SessionRef
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public int StoreId
		{
			get;
			set;
		}

		[ProtoMember(4)]
		public Guid PublisherRef
		{
			get;
			set;
		}

		[ProtoMember(5)]
		public string ProductCode
		{
			get;
			set;
		}
		#endregion
	}
}
