/*
 * Protobuf reply to an SSO login giving status, protocol id, session, user and notification, plus
 * the user's permissions. Permissions are serialized only through the concrete PermissionComm
 * list. An interface-typed property wraps that list for callers.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.DTO
{
	/// <summary>
	/// Single Sign-On (SSO) login response.
	/// </summary>
	[ProtoContract]
	class SsoLoginResponse : ISsoLoginResponse
	{
		public SsoLoginResponse()
		{

		}

		/// <summary>
		/// Copies everything except permissions, so UserPermissions reads as null until it is
		/// assigned.
		/// </summary>
		public SsoLoginResponse(ILoginResponse loginResponse)
		{
			Status = loginResponse.Status;
			SessionRef = loginResponse.SessionRef;
			ProtocolId = loginResponse.ProtocolId;
			UserRef = loginResponse.UserRef;
			Notification = loginResponse.Notification;
		}

		public SsoLoginResponse(StatusCode status, int protocolId,
			Guid sessionRef, Guid userRef, long notification,
			IEnumerable<IPermission> userPermissions)
		{
			Status = status;
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			UserRef = userRef;
			Notification = notification;
			UserPermissions = userPermissions;
		}

		[ProtoMember(1)]
		public StatusCode Status { get; set; }

		[ProtoMember(2)]
		public int ProtocolId { get; set; }

		[ProtoMember(3)]
		public Guid SessionRef { get; set; }

		[ProtoMember(4)]
		public Guid UserRef { get; set; }

		[ProtoMember(5)]
		public long Notification { get; set; }

		public IEnumerable<IPermission> UserPermissions
		{
			get { return _UserPermissions?.OfType<IPermission>(); }
			// A null value becomes an empty list. Otherwise only PermissionComm elements are kept,
			// so from two PermissionComm and one other IPermission the stored list holds two.
			set { _UserPermissions = value == null ? new List<PermissionComm>() : value.OfType<PermissionComm>().ToList(); }
		}
		
		/// <summary>
		/// This is the only permissions member with a ProtoMember tag, so it alone is serialized.
		/// </summary>
		[ProtoMember(6)]
		public List<PermissionComm> _UserPermissions { get; set; }
	}
}
