/*
 * Protobuf message holding a resource's Id, raw byte Value, Name and integer ResourceType. The
 * copy constructor takes all four from an IResourceData and shares the byte array; the private
 * empty constructor blocks blank construction from outside.
 */
using RALROZA.Common;

// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class ResourceData : IResourceData 
    {
        private ResourceData()
        {

        }

        public ResourceData(IResourceData data)
        {
            this.Id = data.Id;
            this.Value = data.Value;
            this.Name = data.Name;
            this.ResourceType = data.ResourceType;      
          
        }

        

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public byte[] Value { get; set; }

        [ProtoMember(3)]
        public string Name { get; set; }

        [ProtoMember(4)]
        public int ResourceType { get; set; }
    }
}
