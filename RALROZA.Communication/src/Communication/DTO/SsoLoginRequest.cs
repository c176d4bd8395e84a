/*
 * Protobuf message for a single sign-on login, carrying session, device, user, app configuration,
 * provider, token, publisher and tenant override fields. The class has no access modifier, so it
 * is internal to its assembly and other code reaches it through ISsoLoginRequestLogin. Instances
 * are built empty for the deserializer, copied from another ISsoLoginRequestLogin, or filled from
 * explicit arguments.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using System;

namespace Communication.DTO
{
	/// <summary>
	/// Single Sign-On (SSO) login request.
	/// </summary>
	[ProtoContract]
	class SsoLoginRequest : ISsoLoginRequestLogin
	{
		public SsoLoginRequest() { }

		/// <summary>
		/// Copies all twelve interface properties as they are, with no null checks.
		/// </summary>
		public SsoLoginRequest(ISsoLoginRequestLogin loginRequestLoginRequest)
		{
			ProtocolId = loginRequestLoginRequest.ProtocolId;
			SessionRef = loginRequestLoginRequest.SessionRef;
			DeviceId = loginRequestLoginRequest.DeviceId;
			Description = loginRequestLoginRequest.Description;
			UserName = loginRequestLoginRequest.UserName;
			Aspect1 = loginRequestLoginRequest.Aspect1;
			Aspect2 = loginRequestLoginRequest.Aspect2;
			AppConfigId = loginRequestLoginRequest.AppConfigId;
			Provider = loginRequestLoginRequest.Provider;
			AuthToken = loginRequestLoginRequest.AuthToken;
			PublisherRef = loginRequestLoginRequest.PublisherRef;
			TenantIdOverride = loginRequestLoginRequest.TenantIdOverride;
		}

		/// <summary>
		/// Parameter order differs from the ProtoMember tags. For example, deviceId is the third
		/// argument but uses tag 5, and authToken is the tenth argument but uses tag 4.
		/// </summary>
		public SsoLoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName, int aspect1, int aspect2, string appConfigId, AuthProviderType provider, string authToken, Guid publisherRef, string tenantIdOverride)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			DeviceId = deviceId;
			Description = description;
			UserName = userName;
			Aspect1 = aspect1;
			Aspect2 = aspect2;
			AppConfigId = appConfigId;
			Provider = provider;
			AuthToken = authToken;
			PublisherRef = publisherRef;
			TenantIdOverride = tenantIdOverride;
		}

		/// <summary>
		/// Tag numbers, not declaration order, define the wire layout. Renumbering a member breaks
		/// messages exchanged with peers that use the old numbers.
		/// </summary>
		[ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoMember(2)]
		public Guid SessionRef { get; set; }
		[ProtoMember(3)]
		public string UserName { get; set; }
		[ProtoMember(4)]
		public string AuthToken { get; set; }
		[ProtoMember(5)]
		public string DeviceId { get; set; }
		[ProtoMember(6)]
		public string Description { get; set; }
		[ProtoMember(7)]
		public int Aspect1 { get; set; }
		[ProtoMember(8)]
		public int Aspect2 { get; set; }
		[ProtoMember(9)]
		public string AppConfigId { get; set; }
		[ProtoMember(10)]
		public AuthProviderType Provider { get; set; }
		[ProtoMember(11)]
		public Guid PublisherRef { get; set; }
		[ProtoMember(12)]
		public string TenantIdOverride { get; set; }
	}
}
