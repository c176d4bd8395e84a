/*
 * Protobuf message pairing an Id and string Value with a HeadId. The copy constructor takes all
 * three from any IDocIdRefData, while the private empty constructor stays closed to outside
 * callers.
 */
using RALROZA.Common;

// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class DocIdRefData : IDocIdRefData
    {
        private DocIdRefData()
        {
          
        }

        public DocIdRefData(IDocIdRefData data)
        {
            this.Id = data.Id;
            this.Value = data.Value;
            this.HeadId = data.HeadId;
        }

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }

        [ProtoMember(3)]
        public int HeadId { get; set; }
    }
}
