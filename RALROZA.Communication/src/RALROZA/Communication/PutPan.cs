/*
 * Protobuf terminal request that uploads a byte payload for a title and table within a session.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPan : IPutPanTitle, ITerminalRequest
    {
        #region Factories, Constructors

        public PutPan()
        {
        }



        /// <summary>
        /// The argument order (protocol id, title, session) differs from the tag order, where
        /// SessionRef is tag 2 and TitleRef is tag 3. Swapping the two Guids at a call site still
        /// compiles.
        /// </summary>
        public PutPan(Int32 protocolId, Guid titleRef, Guid sessionRef,
            TableRef tableIds, Byte[] data)
        {
            ProtocolId = protocolId; TitleRef = titleRef;
            SessionRef = sessionRef; TableIds = tableIds; Data = data;
        }





        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid TitleRef { get; set; }
        [ProtoMember(4)]
        public TableRef TableIds { get; set; }
        /// <summary>
        /// The array is stored by reference, not copied, so changing it after construction changes
        /// what gets serialized.
        /// </summary>
        [ProtoMember(5)]
        public Byte[] Data { get; set; }

        #endregion
    }
}
