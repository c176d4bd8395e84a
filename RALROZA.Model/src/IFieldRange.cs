using RALROZA.Common;

namespace RALROZA.Model
{
    /// <summary>
    /// A range of a document that belongs to a search field.
    /// </summary>
    public interface IFieldRange : IRange
    {
        int FieldId { get; set; }
    }
}
