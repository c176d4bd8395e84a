using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Model.Interfaces.Content
{
    public interface ICommonSpine : IBasicModel
    {
        /// <summary>
        /// Id of the header (document) at this place of the reading order.
        /// </summary>
        int Document { get; set; }
    }
}
