using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ICommonFieldRangeToDoc : IBasicModel
    {
        int FieldId { get; set; }
        int DocId { get; set; }
    }
}
