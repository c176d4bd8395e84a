using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonResource : IBasicModel
    {
        byte[] Value { get; set; }
    }
}
