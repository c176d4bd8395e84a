using RALROZA.Common;

namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IAnnotationType : IModel
    {
        int Id { get; set; }
        Guid Guid { get; set; }
        /// <summary>
        /// The name of the type.
        /// </summary>
        string Value { get; set; }
        string Color { get; set; }
        DateTime LastUpdate { get; set; }
    }
}
