namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a highlighted range tied to an annotation row (AnnoRowUID).
	/// </summary>
	public interface IAnnotationRangeData : IRangeData
	{
		int Id { get; }
		int AnnoId { get; }
		int DocId { get; }
		string RowUID { get; }
		string AnnoRowUID { get; set; }
	}
}
