/*
 * Response message whose only serialized content is the status code in field 1.
 */
using RALROZA.Common;
using Common.Communication;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]

    public class PostProcessBookR : IPostProcessBookR
    {
        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
     
        /// <summary>
        /// protobuf-net uses this constructor when it creates the object during deserialization.
        /// </summary>
        public PostProcessBookR()
        {

        }

        public PostProcessBookR(StatusCode status, byte[] response)
        {
            Status = status;
        }
    }
}
