/*
 * Defines the protobuf envelope sent as a request. It has a communication type, an integer
 * protocol id and an optional raw byte payload that the envelope itself does not interpret.
 */
using System.ComponentModel.Design;
using System.Data.Common;
using System.Dynamic;
using System.IO.Compression;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class WireRequest
	{
		public WireRequest() { }

		[ProtoMember(1)]
		public WireCommunicationType RequestType { get; set; }

		[ProtoMember(2)]
		public int ProtocolId { get; set; }

		/// <summary>
		/// Nullable, so the envelope can be sent with no payload at all.
		/// </summary>
		[ProtoMember(3)]
		public byte[]? RequestPackage { get; set; }

	}
}
