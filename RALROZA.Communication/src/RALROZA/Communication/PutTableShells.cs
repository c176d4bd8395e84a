/*
 * Protobuf terminal request that uploads a byte payload for a session and version.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutTableShells : IPutTableShells, ITerminalRequest
    {
        #region Factories, Constructors

        public PutTableShells()
        {
        }



        /// <summary>
        /// Arguments come in the order protocol id, session, version, data, matching tags 1 to 4.
        /// </summary>
        public PutTableShells(
            int protocallId,
            Guid sessionRef,
            Guid versionRef,
            byte[] data)
        {
            ProtocolId = protocallId;
            SessionRef = sessionRef; VersionRef = versionRef;
            Data = data;
        }




        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public Guid VersionRef { get; set; }
        /// <summary>
        /// The array reference is kept exactly as passed; a null payload stays null.
        /// </summary>
        [ProtoMember(4)]
        public Byte[] Data { get; set; }

        #endregion
    }
}
