/*
 * Protobuf reply to a request to redeem an offline package. It carries a status, protocol id,
 * notification value and pass phrase. It can be built empty for the deserializer, copied from any
 * IRedeemOfflinePackageRegistrationResponse, or filled field by field.
 */
using RALROZA.Common; 
using Common.Communication;
using ProtoBuf;

namespace Communication.DTO
{
	[ProtoContract]
	public class RedeemOfflinePackageResponse : IRedeemOfflinePackageRegistrationResponse
	{
		public RedeemOfflinePackageResponse()
		{
		}

		public RedeemOfflinePackageResponse(IRedeemOfflinePackageRegistrationResponse offlinePackageReq)
		{
			Status = offlinePackageReq.Status;
			ProtocolId = offlinePackageReq.ProtocolId;
			Notification = offlinePackageReq.Notification;
			PassPhrase = offlinePackageReq.PassPhrase;
		}

		/// <summary>
		/// Takes protocolId first, although Status holds tag 1. Callers must pass arguments in this
		/// signature's order, not in tag order.
		/// </summary>
		public RedeemOfflinePackageResponse(int protocolId, StatusCode status, long notification, string passPhrase)
		{
			Status = status;
			ProtocolId = protocolId;
			Notification = notification;
			PassPhrase = passPhrase;
		}

		[ProtoMember(1)]
		public StatusCode Status { get; set; }
		[ProtoMember(2)]
		public int ProtocolId { get; set; }
		[ProtoMember(3)]
		public long Notification { get; set; }
		[ProtoMember(4)]
		public string PassPhrase { get; set; }
	}
}
