/*
 * Request and response messages for pushing a table up and fetching download information. Each is
 * a protobuf-net contract with only an empty constructor, so callers set properties directly.
 */
using System;
using RALROZA.Common;
using ProtoBuf;


namespace RALROZA.Communication
{
	#region   Request
	
	[ProtoContract]
	public class Req_UCSyncUp
	{
		public Req_UCSyncUp() { }

		#region Properties
		[ProtoMember(1)]
		public Guid SessionId { get; set; }
		[ProtoMember(2)]
		public Guid BookRef { get; set; }
		[ProtoMember(3)]
		public Guid TableRef { get; set; }
		[ProtoMember(4)]
		public DateTime LastServerSync { get; set; }
		#endregion
	}
	#endregion
	#region Response
	
	[ProtoContract]
	public class Resp_UCSyncUp
	{
		public Resp_UCSyncUp() { }

		#region Properties
		[ProtoMember(1)]
		public Guid SessionId { get; set; }
		/// <summary>
		/// A plain int, unlike the StatusCode type used by the other replies.
		/// </summary>
		[ProtoMember(2)]
		public int StatusCode { get; set; }
		[ProtoMember(3)]
		public TableRef tableref {get ; set ; }
		[ProtoMember(4)]
		public Guid ServerSideGuid {get ;set ; }
		#endregion

	}
	#endregion



	#region   Request
	
	[ProtoContract]
	public class Req_UCSyncDownInfo
	{
		public Req_UCSyncDownInfo() { }

		#region Properties
		[ProtoMember(1)]
		public Guid SessionId { get; set; }
		[ProtoMember(2)]
		public Guid BookRef { get; set; }
		/// <summary>
		/// This is tag 3 here, whereas Req_UCSyncUp puts LastServerSync at tag 4 after TableRef, so
		/// the two request types do not share a layout.
		/// </summary>
		[ProtoMember(3)]
		public DateTime LastServerSync { get; set; }
		#endregion
	}
	#endregion
	#region Response
	
	[ProtoContract]
	public class Resp_UCSyncDownInfo
	{
		public Resp_UCSyncDownInfo() { }

		#region Properties
		[ProtoMember(1)]
		public int StatusCode { get; set; }
		[ProtoMember(2)]
		public Guid ServerSideGuid {get ;set ; }
		#endregion

	}
	#endregion
}
