using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ICommonMetaTitle : IBasicModel
    {
        IEnumerable<ICommonTermToTitle> TermToTitles { get; set; }
    }
}
