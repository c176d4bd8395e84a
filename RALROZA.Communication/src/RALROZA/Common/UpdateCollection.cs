/*
 * Protobuf message holding starting and resulting version Guids, a protocol id and an instruction
 * byte array.
 */
using ProtoBuf;

namespace RALROZA.Common
{
	[ProtoContract]
	public class UpdateCollection : ICommonUpdateCollection
	{

		/// <summary>
		/// Declared first but uses tag 4, because tags set the encoding.
		/// </summary>
		[ProtoMember(4)]
        public System.Guid StartingVersionUId { get; set; }  

        [ProtoMember(1)]
        public System.Guid ResultingVersinUId { get; set; } 

        [ProtoMember(2)]
        public int ProtocallId { get; set; }  

        [ProtoMember(3)]
        public byte[] Instructions { get; set; } 
		 
	}
}
