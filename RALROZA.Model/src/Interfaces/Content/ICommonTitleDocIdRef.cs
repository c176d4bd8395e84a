using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonTitleDocIdRef : IBasicModel
    {
        string Value { get; set; }
    }
}
