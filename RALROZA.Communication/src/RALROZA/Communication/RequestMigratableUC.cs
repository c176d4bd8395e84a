/*
 * Request for the migratable download of one version and session; protobuf-net writes protocol,
 * version and session under tags 1 to 3, and the empty constructor lets the serializer create
 * instances.
 */
using System;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequestMigratableUC : IRequestMigratableUCDownload, ITerminalRequest
	{
		public RequestMigratableUC()
		{
		}
		public RequestMigratableUC(int protocolId, Guid versionRef, Guid sessionRef)
		{
			ProtocolId = protocolId;
			VersionRef = versionRef;
			SessionRef = sessionRef;
		}

		#region IRequestMigratableUCDownload Members
		[ProtoMember(1)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public Guid VersionRef
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public Guid SessionRef
		{
			get;
			set;
		}
		#endregion

	}
}
