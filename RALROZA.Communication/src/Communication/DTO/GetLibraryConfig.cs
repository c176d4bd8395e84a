/*
 * Request for library configuration by brand key within a session, with a LastUpdate date under
 * tag 4.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetLibraryConfig : IGetLibraryConfigRequest, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public string BrandKey { get; set; }
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public DateTime LastUpdate { get; set; }
        public GetLibraryConfig() { }
        /// <summary>
        /// The lastUpdated argument is stored in LastUpdate. BrandKey is stored exactly as given.
        /// </summary>
        public GetLibraryConfig(int protocolId, string brandKey, Guid sessionRef, DateTime lastUpdated)
        {
            ProtocolId = protocolId;
            BrandKey = brandKey;
            SessionRef = sessionRef;
            LastUpdate = lastUpdated;
        }
    }
}
