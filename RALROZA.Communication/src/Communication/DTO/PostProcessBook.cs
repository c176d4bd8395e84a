/*
 * Request message that names a session and a version to process, with the protocol id, as
 * protobuf-net fields 1 to 3.
 */
using RALROZA.Common;
using Common.Communication;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PostProcessBook : IPostProcessBook
    {
        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid VersionRef { get; set; }

        /// <summary>
        /// This explicit interface member returns the same value as the public VersionRef property.
        /// </summary>
        Guid IPostProcessBook.VersionRef => this.VersionRef;

        public PostProcessBook()
        {
            
        }

        /// <summary>
        /// The parameters put versionRef before sessionRef, while the field numbers put SessionRef
        /// (2) before VersionRef (3).
        /// </summary>
        public PostProcessBook(Int32 protocolId, Guid versionRef, Guid sessionRef)
        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            SessionRef = sessionRef;
        }
    }
}
