/*
 * Reply carrying a status, a ProfessorProcessingState and the version reference it belongs to,
 * under tags 1 to 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using Common.Utility;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetChatTitleStateResponse : IGetChatTitleStateResponse
    {
        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public ProfessorProcessingState ProfessorProcessingState { get; set; }
        [ProtoMember(3)]
        public Guid VersionRef { get; set; }
        public GetChatTitleStateResponse() { }
        /// <summary>
        /// Parameter order matches the tag order: status, state, version. The state argument goes
        /// into the property named after its type.
        /// </summary>
        public GetChatTitleStateResponse(StatusCode status, ProfessorProcessingState state, Guid versionRef)
        {
            Status = status;
            ProfessorProcessingState = state;
            VersionRef = versionRef;
        }
    }
}
