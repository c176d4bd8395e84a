/*
 * Protobuf request carrying a protocol id, session Guid, device Guid and target user id. Instances
 * come from explicit values or are copied from another IImpersonateUserAccount.
 */
using System;
using RALROZA.Common;
using Common.Communication;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class ImpersonateAccountReq : IImpersonateUserAccount
    {
        public ImpersonateAccountReq()
        {
        }

        public ImpersonateAccountReq(IImpersonateUserAccount loginRequest)
        {
            // ProtocolId and SessionRef are read through the IRequestPattern view, so the source
            // must implement that interface or the cast throws InvalidCastException.
            this.ProtocolId = ((IRequestPattern)loginRequest).ProtocolId;
            this.SessionRef = ((IRequestPattern)loginRequest).SessionRef;
            this.DeviceId = loginRequest.DeviceId;
            this.UserId = loginRequest.UserId;
        }

        public ImpersonateAccountReq(Int32 protocolId, Guid sessionRef, Guid deviceId, Int64 targetUserId)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            DeviceId = deviceId;
            this.UserId = targetUserId;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        /// <summary>
        /// Wire tags decide field identity, not declaration or constructor order, so UserId is tag
        /// 3 and DeviceId is tag 4.
        /// </summary>
        [ProtoMember(3)]
        public long UserId { get; set; }

        [ProtoMember(4)]
        public Guid DeviceId { get; set; }
    }

}
