/*
 * Protobuf terminal request that delivers a log text for a session and publisher, flagged with
 * whether it reports a fatal crash.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutLog : IPutLog, ITerminalRequest
    {
        #region Factories, Constructors
        /// <summary>
        /// Parameterless form used for deserialization. Fields keep their defaults until set, so
        /// IsFatalCrash starts false and LogBody starts null.
        /// </summary>
        public PutLog() { }

        public PutLog(IPutLog putLog)
        {
            ProtocolId = putLog.ProtocolId; SessionRef = putLog.SessionRef;
            LogBody = putLog.LogBody;
            PublisherRef = putLog.PublisherRef;
            IsFatalCrash = putLog.IsFatalCrash;
        }

        /// <summary>
        /// Arguments come in the order protocol id, session, body, publisher, crash flag; the third
        /// argument feeds LogBody.
        /// </summary>
        public PutLog(
            Int32 protocolId, Guid sessionRef, string logBogy, Guid publisherRef,
            Boolean isFatalCrash)
        {
            ProtocolId = protocolId; SessionRef = sessionRef;
            LogBody = logBogy; PublisherRef = publisherRef;
            IsFatalCrash = isFatalCrash;
        }


        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public String LogBody { get; set; }

        [ProtoMember(4)]
        public Guid PublisherRef { get; set; }

        /// <summary>
        /// When this field is absent from the wire it reads back as false.
        /// </summary>
        [ProtoMember(5)]
        public Boolean IsFatalCrash { get; set; }


        #endregion
    }
}
