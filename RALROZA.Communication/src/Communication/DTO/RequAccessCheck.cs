/*
 * Protobuf request asking whether a session may access a title, keyed by protocol id and by title
 * and session Guids.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using System;

namespace Communication.DTO
{
	[ProtoContract]
	public class RequAccessCheck : IRequestAccessCheckRequest
	{
		public RequAccessCheck() { }

		/// <summary>
		/// Takes titleRef before sessionRef. Both are Guids, so swapped arguments still compile.
		/// </summary>
		public RequAccessCheck(int protocolId, Guid titleRef, Guid sessionRef)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			TitleRef = titleRef;
		}

		[ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoMember(2)]
		public Guid TitleRef { get; set; }
		[ProtoMember(3)]
		public Guid SessionRef { get; set; }
	}
}
