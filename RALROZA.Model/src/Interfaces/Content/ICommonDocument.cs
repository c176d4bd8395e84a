using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonDocument : IBasicModel
    {
        string Value { get; set; }
    }
}
