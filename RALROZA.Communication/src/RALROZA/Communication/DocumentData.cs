/*
 * Protobuf Id and Value pair copied from an IDocumentData. The copy constructor reads both through
 * the IIntValuePairData view, so a source lacking that interface throws InvalidCastException.
 */
using RALROZA.Common;

// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class DocumentData : IDocumentData
    {
        private DocumentData()
        {

        }

        public DocumentData(IDocumentData data)
        {
            this.Id = ((IIntValuePairData)data).Id;
            this.Value = ((IIntValuePairData)data).Value;
        }

       

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }
    }
}
