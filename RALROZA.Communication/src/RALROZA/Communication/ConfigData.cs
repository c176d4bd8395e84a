// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;
    using Model;

    /// <summary>
    /// Pairs an integer Id with a raw byte Value, and protobuf tags 1 and 2 fix their wire
    /// identity.
    /// </summary>
    [ProtoContract]
    public class ConfigData : IConfigData
    {
        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public byte[] Value { get; set; }
    }
}
