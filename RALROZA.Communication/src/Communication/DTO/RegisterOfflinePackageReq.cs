/*
 * Protobuf message a client sends to begin offline registration for a user, identified by protocol
 * id, session and target user id. It can be built empty for the deserializer, copied from another
 * IRegisterOfflinePackageReq, or filled directly.
 */
using RALROZA.Common;
using Common.Communication;
using ProtoBuf;
using System;

namespace Communication.DTO
{
	/// <summary>
	/// First part of the handshake to register a tablet for offline use
	/// </summary>
	[ProtoContract]
	public class RegisterOfflinePackageReq : IRegisterOfflinePackageReq
	{
		public RegisterOfflinePackageReq() { }

		public RegisterOfflinePackageReq(IRegisterOfflinePackageReq offlinePackageReq)
		{
			ProtocolId = offlinePackageReq.ProtocolId;
			SessionRef = offlinePackageReq.SessionRef;
			UserId = offlinePackageReq.UserId;
		}

		/// <summary>
		/// targetUserId is stored as UserId, which is sent under tag 3.
		/// </summary>
		public RegisterOfflinePackageReq(int protocolId, Guid sessionRef, long targetUserId)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			UserId = targetUserId;
		}

		[ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoMember(2)]
		public Guid SessionRef { get; set; }
		[ProtoMember(3)]
		public long UserId { get; set; }
	}
}
