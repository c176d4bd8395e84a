namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of an annotation type: id, name, colour and time of last change.
	/// </summary>
	public interface IAnnotationTypeData : IIntValuePairData
	{
		string Color { get; }
		DateTime LastUpdate { get; }
		int UserId { get; }
		string RowUID { get; }
	}
}
