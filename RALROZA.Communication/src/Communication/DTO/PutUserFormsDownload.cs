/*
 * Request message that asks for the user forms of one title, sent with the protocol id, session
 * reference and a server time stamp as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserFormsDownload : IPutUserFormsDownload
    {

        public PutUserFormsDownload()
        {

        }

        public PutUserFormsDownload(Int32 protocol, Guid sessionRef,
                                    Guid titleRef, DateTime serverTimeStamp)
        {

            this.TitleRef = titleRef;
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.ServerTimeStamp = serverTimeStamp;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid TitleRef { get; set; }
        /// <summary>
        /// ServerTimeStamp holds the DateTime exactly as passed in, and this class does no
        /// conversion of its kind or time zone.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4)]
        public DateTime ServerTimeStamp { get; set; }
    }
}
