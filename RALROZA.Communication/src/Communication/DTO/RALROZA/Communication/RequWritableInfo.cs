using Common.Communication;

namespace Communication.DTO.RALROZA.Communication
{
	/// <summary>
	/// Used by a client or server to request the writable info of a session.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class RequWritableInfo : global::RALROZA.Common.IRequestWritableInfo
	{
		[ProtoBuf.ProtoMember(1)]
		public int ProtocolId { get; set; }
		[ProtoBuf.ProtoMember(2)]
		public System.Guid SessionRef { get; set; }

		public RequWritableInfo()
		{

		}

		public RequWritableInfo(global::RALROZA.Common.IRequestTitles titlesRequest)
		{
			this.ProtocolId = titlesRequest.ProtocolId;
			this.SessionRef = titlesRequest.SessionRef;
		}

		public RequWritableInfo(int protocolId, System.Guid sessionRef)
		{
			ProtocolId = protocolId;
			SessionRef = sessionRef;
		}
	}
}
