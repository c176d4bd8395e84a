/*
 * Protobuf response to a title payload upload, echoing the protocol id, session, title and table
 * references with a StatusCode.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPanR : IPutPanTitleResponse
    {
        #region Factories, Constructors

        public PutPanR()
        {
        }

        /// <summary>
        /// Sets all five fields in tag order, from Status (tag 1) to TableIds (tag 5).
        /// </summary>
        public PutPanR(
                StatusCode status, Int32 protocolId, Guid sessionRef,
                Guid titleRef, TableRef tableIds)
        {
            Status = status;
            ProtocolId = protocolId; SessionRef = sessionRef;
            TitleRef = titleRef; TableIds = tableIds;
        }



        #endregion

        #region Properties
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid TitleRef { get; set; }
        [ProtoMember(5)]
        public TableRef TableIds { get; set; }

        #endregion
    }
}
