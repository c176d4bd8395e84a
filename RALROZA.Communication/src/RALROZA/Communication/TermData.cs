// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class TermData : IntValuePairData, ITermData
    {
        public TermData()
        {
        }
        
        /// <summary>
        /// After base(data) runs, Id and Value are assigned again through the IIntValuePairData
        /// view, so the tag-1 and tag-2 overrides hold the source's values. The cast throws if the
        /// source lacks that interface.
        /// </summary>
        public TermData(ITermData data) : base(data)
        {
            Id = ((IIntValuePairData)data).Id;
            Value = ((IIntValuePairData)data).Value;
        }

        [ProtoMember(1)]
        public override int Id { get; set; }

        [ProtoMember(2)]
        public override string Value { get; set; }
    }
}
