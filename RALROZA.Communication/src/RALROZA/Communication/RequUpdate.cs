/*
 * Request for an update between two versions within a session; protobuf-net writes protocol,
 * session, starting version and resulting version under tags 1 to 4, and the empty constructor
 * exists for the serializer.
 */
using System;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequUpdate : IRequestUpdate, ITerminalRequest
	{
		public RequUpdate()
		{
		}
		public RequUpdate(int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			StartingVersionRef = startingVersionRef;
			ResultingVersionRef = resultingVersionRef;
		}

		#region IRequestUpdate Members
		[ProtoMember(1)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public Guid SessionRef
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public Guid StartingVersionRef
		{
			get;
			set;
		}

		[ProtoMember(4)]
		public Guid ResultingVersionRef
		{
			get;
			set;
		}
		#endregion

	}
}
