/*
 * Protobuf request uploading a user's book for a session. It carries a display name, the file name
 * and the whole file content as one byte array.
 */
using RALROZA.Common;
using Common.Communication;
using ProtoBuf;
using System;

namespace Communication.DTO
{
    [ProtoContract]
    public class UploadUserBook : IUploadUserBook
    {
		public UploadUserBook() { }

		public UploadUserBook(int protocolId, Guid sessionRef, string bookName, byte[] bookBytes, string fileName)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			BookName = bookName;
			BookBytes = bookBytes;
			FileName = fileName;
		}

		[ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoMember(2)]
		public Guid SessionRef { get; set; }
		[ProtoMember(3)]
		public string BookName { get; set; }
		/// <summary>
		/// The entire book is carried in this single array within one message.
		/// </summary>
		[ProtoMember(4)]
		public byte[] BookBytes { get; set; }
		[ProtoMember(5)]
		public string FileName { get; set; }
	}
}
