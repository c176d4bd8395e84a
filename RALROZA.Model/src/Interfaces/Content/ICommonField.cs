using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonField : IBasicModel
    {
        string Value { get; set; }
    }
}
