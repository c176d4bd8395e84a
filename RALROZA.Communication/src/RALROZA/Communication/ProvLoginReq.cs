/*
 * Protobuf login request for an external auth provider. It carries the same ten fields as the
 * plain login request under tags 1 to 10, plus the provider type and its token under tags 11 and
 * 12. Values come from explicit arguments or are copied one to one from another IProviderLogin,
 * without checks.
 */
using System;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class ProvLoginReq : IProviderLogin
    {
        public ProvLoginReq()
        {
        }

        /// <summary>
        /// Copies every member as is, Token and Password included, and validates none of them.
        /// </summary>
        public ProvLoginReq(IProviderLogin loginRequest)
        {
            this.ProtocolId = loginRequest.ProtocolId;
            this.SessionRef = loginRequest.SessionRef;
            this.UserName = loginRequest.UserName;
            this.Password = loginRequest.Password;
            this.DeviceId = loginRequest.DeviceId;
            this.Description = loginRequest.Description;
            this.LicenseRef = loginRequest.LicenseRef;
            this.Aspect1 = loginRequest.Aspect1;
            this.Aspect2 = loginRequest.Aspect2;
            this.AppConfigId = loginRequest.AppConfigId;
            this.Provider = loginRequest.Provider;
            this.Token = loginRequest.Token;
        }

        /// <summary>
        /// licenceRef stays last so it can be optional, defaulting to Guid.Empty. provider and
        /// token come just before it, and deviceId precedes userName, unlike the tag order.
        /// </summary>
        public ProvLoginReq(Int32 protocolId, Guid sessionRef, string deviceId, string description, string userName, string password, Int32 aspect1, Int32 aspect2, string appConfigId, AuthProviderType provider, string token, Guid licenceRef = default(Guid))
        {
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.DeviceId = deviceId;
            this.Description = description;
            this.UserName = userName;
            this.Password = password;
            this.LicenseRef = licenceRef;
            this.Aspect1 = aspect1;
            this.Aspect2 = aspect2;
            this.AppConfigId = appConfigId;
            this.Provider = provider;
            this.Token = token;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public string UserName { get; set; }

        [ProtoMember(4)]
        public string Password { get; set; }

        [ProtoMember(5)]
        public string DeviceId { get; set; }

        [ProtoMember(6)]
        public string Description { get; set; }

        [ProtoMember(7)]
        public Guid LicenseRef { get; set; }

        [ProtoMember(8)]
        public Int32 Aspect1 { get; set; }

        [ProtoMember(9)]
        public Int32 Aspect2 { get; set; }

        [ProtoMember(10)]
        public string AppConfigId { get; set; }

        /// <summary>
        /// Tags 11 and 12 follow the login fields. Any new field needs a fresh number, since
        /// reusing one would clash with peers that read the old meaning.
        /// </summary>
        [ProtoMember(11)]
        public AuthProviderType Provider { get; set; }

        [ProtoMember(12)]
        public string Token { get; set; }
    }
}
