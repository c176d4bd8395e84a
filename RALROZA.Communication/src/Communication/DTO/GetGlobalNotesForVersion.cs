/*
 * Request for the global notes of one version within a session. It adds a LastSync date under tag
 * 4 to the protocol id, session and version.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetGlobalNotesForVersion : IGetGlobalNotesForVersion, ITerminalRequest
    {
        public GetGlobalNotesForVersion() { }
        /// <summary>
        /// The parameter named protocol fills ProtocolId. This constructor sets all four values,
        /// while the parameterless one leaves LastSync at DateTime.MinValue.
        /// </summary>
        public GetGlobalNotesForVersion(int protocol, Guid sessionRef, Guid versionRef, DateTime lastSync)
        {
            ProtocolId = protocol;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            LastSync = lastSync;
        }
        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public Guid VersionRef { get; set; }
        [ProtoMember(4)]
        public DateTime LastSync { get; set; }
    }
}
