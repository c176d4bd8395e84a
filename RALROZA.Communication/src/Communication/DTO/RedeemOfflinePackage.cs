using System;
using Common.Communication;
using ProtoBuf;

namespace Communication.DTO
{
	/// <summary>
	/// Used when the tablet has already completed offline registration 
	/// with the server and can now redeem the offline package.
	/// </summary>
	[ProtoContract]
	public class RedeemOfflinePackage : IRedeemOfflinePackageRegistration
	{
		public RedeemOfflinePackage() { }

		public RedeemOfflinePackage(IRedeemOfflinePackageRegistration offlinePackageReq)
		{
			ProtocolId = offlinePackageReq.ProtocolId;
			SessionRef = offlinePackageReq.SessionRef;
			License = offlinePackageReq.License;
		}

		public RedeemOfflinePackage(int protocolId, Guid sessionRef, Guid license)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			License = license;
		}

		[ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoMember(2)]
		public Guid SessionRef { get; set; }
		[ProtoMember(3)]
		public Guid License { get; set; }
	}
}
