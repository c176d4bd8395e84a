/*
 * Protobuf reply to an UploadUserBook request, returning the book name, status, protocol id,
 * session, and title and version Guids. It has only an empty constructor, so senders set each
 * property.
 */
using RALROZA.Common;
using Common.Communication;
using ProtoBuf;
using System;

namespace Communication.DTO
{
    [ProtoContract]
    public class UploadUserBookResponse :  IUploadUserBookResponse
    {
		[ProtoMember(1)]
		public string BookName { get; set; }
		[ProtoMember(2)]
		public Guid TitleRef { get; set; }
		[ProtoMember(3)]
		public Guid VersionRef { get; set; }
		[ProtoMember(4)]
		public StatusCode Status { get; set; }
		[ProtoMember(5)]
		public int ProtocolId { get; set; }
		[ProtoMember(6)]
		public Guid SessionRef { get; set; }

		public UploadUserBookResponse() { }
	}
}
