namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of the span of a field inside a document.
	/// </summary>
	public interface IFieldRangeToDocData : IRangeData
	{
		int Id { get; }
		int DocId { get; }
		int FieldId { get; }
	}
}
