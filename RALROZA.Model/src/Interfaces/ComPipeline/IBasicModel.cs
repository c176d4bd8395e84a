using RALROZA.Common;

namespace RALROZA.Model.Interfaces.ComPipeline
{
    public interface IBasicModel : IModel
    {
        /// <summary>
        /// A row of a book table keyed by an integer id, which the pipeline sets from the row data.
        /// </summary>
        int Id { get; set; }
    }
}
