using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonTerm : IBasicModel
    {
        string Value { get; set; }
    }
}
