/*
 * Protobuf reply to RegisterOfflinePackageReq carrying the status, protocol id, notification
 * value, pass phrase and license Guid. It has only an empty constructor for deserialization and
 * one that takes every field.
 */
using RALROZA.Common;
using Common.Communication;
using ProtoBuf;
using System;

namespace Communication.DTO
{
	/// <summary>
	/// Detail returned to client as a reply to RegisterOfflinePackageReq
	/// </summary>
	[ProtoContract]
	public class RegisterOfflinePackageResponse : IRegisterOfflinePackageResponse
	{
		public RegisterOfflinePackageResponse()
		{
		}

		/// <summary>
		/// Argument order differs from tag order: notification comes last here but uses tag 3, and
		/// license uses tag 5.
		/// </summary>
		public RegisterOfflinePackageResponse(StatusCode status, int protocolId, string passPhrase, Guid license, long notification)
		{
			Status = status;
			ProtocolId = protocolId;
			Notification = notification;
			PassPhrase = passPhrase;
			License = license;
		}

		[ProtoMember(1)]
		public StatusCode Status { get; set; }

		[ProtoMember(2)]
		public int ProtocolId { get; set; }

		[ProtoMember(3)]
		public long Notification { get; set; }


		[ProtoMember(4)]
		public string PassPhrase { get; set; }

		[ProtoMember(5)]
		public Guid License { get; set; }
	}
}
