/*
 * Carries a status, protocol id, session reference and a list of uploaded titles as a protobuf-net
 * contract. Only the concrete list in field 4 is serialized, and UploadedTitles is the
 * interface-typed view that callers read and write.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class GetProcessingUserTitlesResponse : IGetProcessingUserTitlesResponse
    {
        public GetProcessingUserTitlesResponse()
        {

        }

        public GetProcessingUserTitlesResponse(int protocolId, Guid sessionRef,
                                                StatusCode status, IEnumerable<IUserUploadedTitle> uploadedTitles)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            Status = status;
            UploadedTitles = uploadedTitles;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [global::ProtoBuf.ProtoMember(4)]
        public List<UserUploadedTitle> _UploadedTitles { get; set; }
        /// <summary>
        /// Reading returns null only while _UploadedTitles is unset. Writing null stores an empty
        /// list. Writing a sequence keeps only its UserUploadedTitle elements, so 3 items of which
        /// 1 is another IUserUploadedTitle type leave 2.
        /// </summary>
        public IEnumerable<IUserUploadedTitle> UploadedTitles
        {
            get { return this._UploadedTitles?.OfType<IUserUploadedTitle>(); }
            set
            {
                this._UploadedTitles = value == null
                                    ? new List<UserUploadedTitle>()
                                    : value.OfType<UserUploadedTitle>().ToList();
            }
        }
    }
}
