/*
 * Defines the protobuf envelope returned for a request. It holds a status code, the communication
 * type, the user session status and an optional raw byte payload.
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
	public class WireResponse
	{
		public WireResponse() { }

		[ProtoMember(1)]
		public StatCode StatID { get; set; }


		[ProtoMember(2)]
		public WireCommunicationType ResponseType { get; set; }

		[ProtoMember(3)]
		public UserSessionStatusValues SessionStatus { get; set; }

		/// <summary>
		/// Nullable, so a response can carry a status without any returned data.
		/// </summary>
		[ProtoMember(4)]
		public byte[]? ReturnPackage { get; set; }

	}
}
