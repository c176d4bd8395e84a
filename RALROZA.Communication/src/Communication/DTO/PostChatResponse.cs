/*
 * Response message that holds a status code and a raw byte array as protobuf-net fields 1 and 2;
 * nothing here interprets the bytes.
 */
using RALROZA.Common;
using Common.Communication;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PostChatResponse : Common.Communication.IPostChatResponse
    {
        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public byte[] Response { get; set; }

        /// <summary>
        /// protobuf-net uses this constructor when it creates instances during deserialization.
        /// </summary>
        public PostChatResponse()
        {
            
        }

        public PostChatResponse(StatusCode status,
                               byte[] response)
        {
            Status = status;
            Response = response;
        }
    }
}
