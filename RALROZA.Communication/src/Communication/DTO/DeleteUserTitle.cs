/*
 * Request asking to delete one user-uploaded title, named by its Guid, within a session. The
 * protocol id, session and title reference travel under tags 1 to 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class DeleteUserTitle : IDeleteUserTitle, ITerminalRequest
    {
        public DeleteUserTitle() { }
        /// <summary>
        /// Argument order follows the tag order, so each argument lands in the property with the
        /// matching tag.
        /// </summary>
        public DeleteUserTitle(int protocolId, Guid sessionRef, Guid userUploadedTitleRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            UserUploadedTitleRef = userUploadedTitleRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid UserUploadedTitleRef { get; set; }
    }

}
