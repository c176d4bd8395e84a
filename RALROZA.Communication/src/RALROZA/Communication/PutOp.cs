/*
 * Protobuf terminal request reporting a completed Operation for a session, with its arguments
 * carried as a JSON string.
 */
using System;
using RALROZA.Common;
using ProtoBuf;


namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutOp : IPutOperation, ITerminalRequest
    {
        #region Factories, Constructors

        public PutOp()
        {
        }

        /// <summary>
        /// Copies all four fields from any IPutOperation implementation.
        /// </summary>
        public PutOp(IPutOperation putOperation)
        {
            ProtocolId = putOperation.ProtocolId; SessionRef = putOperation.SessionRef;
            CompletedOp = putOperation.CompletedOp;
            JsonArgs = putOperation.JsonArgs;
        }
        public PutOp(Int32 protocolId, Guid sessionRef, Operation completedOp, String jsonArgs)
        {
            ProtocolId = protocolId; SessionRef = sessionRef;
            CompletedOp = completedOp; JsonArgs = jsonArgs;
        }
        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Operation CompletedOp { get; set; }
        /// <summary>
        /// JsonArgs is passed through as text. Nothing here parses or validates it, so whatever
        /// string is set, including null, reaches the receiver unchanged.
        /// </summary>
        [ProtoMember(4)]
        public String JsonArgs { get; set; }


        #endregion
    }
}
