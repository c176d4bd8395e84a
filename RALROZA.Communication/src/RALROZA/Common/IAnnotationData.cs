namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a user annotation.
	/// </summary>
	public interface IAnnotationData
	{
		int Id { get; }
		string Note { get; }
		DateTime LastUpdate { get; }
		int AnnotationTypeId { get; }
		string AnnotationTypeRowUID { get; }
		string RowUID { get; }
	}
}
