/*
 * Reply with a status, PermissionComm entries exposed as IPermission, a notification value, and
 * the echoed protocol id and session. Tags are Status 1, permissions 2, Notification 3, ProtocolId
 * 4 and SessionRef 5, whatever the declaration order.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetUserPermissionResponse : IGetUserPermissionsResponse, IResponsePattern, IRequestPattern, ITerminalRequest
    {
        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public List<PermissionComm> _UserPermissions { get; set; }
        /// <summary>
        /// Returns the stored list itself without filtering. It is null when none was set.
        /// </summary>
        public IEnumerable<IPermission> UserPermissions => _UserPermissions;
        [ProtoMember(3)]
        public long Notification { get; set; }
        public GetUserPermissionResponse() { }
        /// <summary>
        /// Arguments come as status, permissions, notification, protocol id, session, an order that
        /// matches neither the tags nor the other responses here.
        /// </summary>
        public GetUserPermissionResponse(StatusCode status, List<PermissionComm> userPermissions, long notification, int protocolId, Guid sessionRef)
        {
            Status = status;
            _UserPermissions = userPermissions;
            Notification = notification;
            SessionRef = sessionRef;
            ProtocolId = protocolId;
        }

        [ProtoMember(4)]
        public int ProtocolId { get; set; }

        [ProtoMember(5)]
        public Guid SessionRef { get; set; }
    }
}
