using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ICommonMetaDocument : IBasicModel
    {
        /// <summary>
        /// The document's term ids in reading order.
        /// </summary>
        IEnumerable<int> Content { get; set; }
        IEnumerable<ICommonFieldRangeToDoc> Fields { get; set; }
        IEnumerable<ICommonTermToDoc> TermToDocs { get; set; }
    }
}
