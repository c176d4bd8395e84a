/*
 * Protobuf reply to an access check that holds only a StatusCode and is marked with the
 * ComTransform attribute.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common; 
using RALROZA.Communication;

namespace Communication.DTO
{
	[ProtoContract]
	[ComTransform]
	public class RequAccessCheckR : IRequestAccessCheckResponse
	{
		public RequAccessCheckR()
		{
		}

		public RequAccessCheckR(StatusCode status)
		{
			Status = status;
		}

		[ProtoMember(1)]
		public StatusCode Status { get; set; }
	}
}
