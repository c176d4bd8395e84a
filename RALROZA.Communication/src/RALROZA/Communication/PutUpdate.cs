/*
 * Sends an update from a terminal as an instruction byte array that pairs a starting and a
 * resulting version ref within a session; the bytes are carried as they are given.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class PutUpdate : IPutUpdate, ITerminalRequest
    {
        public PutUpdate()
        {
        }

        public PutUpdate(int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, byte[] instructionSet)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            StartingVersionRef = startingVersionRef;
            ResultingVersionRef = resultingVersionRef;
            InstructionSet = instructionSet;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid StartingVersionRef { get; set; }

        [ProtoMember(4)]
        public Guid ResultingVersionRef { get; set; }

        /// <summary>
        /// The constructor stores the caller's array reference rather than a copy, so later changes
        /// to that array show in this message.
        /// </summary>
        [ProtoMember(5)]
        public byte[] InstructionSet { get; set; }
    }
}
