/*
 * Protobuf reply to a provider login carrying status, protocol id, session and user Guids and a
 * notification value. It also holds either a permission list or a user name and salted value,
 * depending on the constructor used. Permissions travel as the tag-8 list of PermissionComm and
 * are read through UserPermissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Communication;
using RALROZA.Model;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class ProvLoginResponse : IProviderLoginResponse
    {
        public ProvLoginResponse()
        {
        }

        /// <summary>
        /// Takes any ILoginResponse and copies its shared fields. The permission list, user name
        /// and salted value are not set, so UserPermissions returns null afterwards.
        /// </summary>
        public ProvLoginResponse(ILoginResponse loginResponse)
        {
            this.Status = loginResponse.Status;
            this.SessionRef = loginResponse.SessionRef;
            this.Status = loginResponse.Status;
            this.UserRef = loginResponse.UserRef;
            this.Notification = loginResponse.Notification;
        }
        
        public ProvLoginResponse(StatusCode status, Int32 protocolId, Guid sessionRef, Guid userRef, Int64 notification, IEnumerable<IPermission> userPermissions)
        {
            this.Status = status;
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.UserRef = userRef;
            this.Notification = notification;
            this.UserPermissions = userPermissions;
        }

        /// <summary>
        /// This overload leaves _UserPermissions null, so UserPermissions reads as null rather than
        /// empty. The other overload instead leaves UserName and SaltedValue null.
        /// </summary>
        public ProvLoginResponse(StatusCode status, Int32 protocolId, Guid sessionRef, Guid userRef, Int64 notification, string username, string salted)
        {
            this.Status = status;
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.UserRef = userRef;
            this.Notification = notification;
            this.UserName = username;
            this.SaltedValue = salted;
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

        [ProtoMember(6)]
        public string UserName { get; set; }

        [ProtoMember(7)]
        public string SaltedValue { get; set; }

        public IEnumerable<IPermission> UserPermissions
        {
            get
            {
                if (this._UserPermissions == null)
                {
                    // Unlike the setter, the getter creates no list, so null means no permissions
                    // were ever assigned.
                    return null;
                }
                return this._UserPermissions.OfType<IPermission>();
            }
            set
            {
                if (value == null)
                {
                    this._UserPermissions = new List<PermissionComm>();
                }
                else
                {
                    // Only PermissionComm instances are kept. Any other IPermission type, or a
                    // null entry, is dropped, so passing three other implementations yields an
                    // empty list.
                    this._UserPermissions = value.OfType<PermissionComm>().ToList<PermissionComm>();
                }
            }
        }

        [ProtoMember(8)]
        public List<PermissionComm> _UserPermissions { get; set; }
    }
}
