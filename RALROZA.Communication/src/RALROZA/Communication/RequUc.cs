/*
 * Download request whose four values (protocol, version, session and last sync time) are written
 * by protobuf-net under tags 1 to 4 in that order; the parameterless constructor leaves them at
 * defaults so the serializer can fill them.
 */
using System;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequUc : IRequestUCDownload, ITerminalRequest
	{
		public RequUc()
		{
		}
		public RequUc(int protocolId, Guid versionRef, Guid sessionRef, DateTime lastSyncTime)
		{
			ProtocolId = protocolId;
			VersionRef = versionRef;
			SessionRef = sessionRef;
			LastSyncTime = lastSyncTime;
		}

		#region IRequestUCDownload Members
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

		[ProtoMember(4)]
		public DateTime LastSyncTime
		{
			get;
			set;
		}
		#endregion

	}
}
