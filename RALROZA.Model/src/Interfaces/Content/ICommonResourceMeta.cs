using RALROZA.Common;
using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonResourceMeta : IBasicModel
    {
        string Title { get; set; }
        string Description { get; set; }
        ResourceType Type { get; set; }
    }
}
