/*
 * Carries book metadata as a protobuf message. The public constructor copies Id, Value and Name
 * from any IBookMetaData, and the private empty constructor stops outside code from building blank
 * instances.
 */
using RALROZA.Common;

// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class BookMetaData : IBookMetaData
    {
        private BookMetaData()
        {

        }

        public BookMetaData(IBookMetaData data)
        {
            this.Id   = data.Id;
            this.Value = data.Value;
            this.Name = data.Name;
        }

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }

        [ProtoMember(3)]
        public string Name { get; set; }
    }
}
