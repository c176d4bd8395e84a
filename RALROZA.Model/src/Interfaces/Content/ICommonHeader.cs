using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonHeader : IBasicModel
    {
        int Parent { get; set; }
        string Value { get; set; }
        int ChildCount { get; set; }
    }
}
