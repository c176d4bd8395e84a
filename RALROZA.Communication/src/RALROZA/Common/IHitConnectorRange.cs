namespace RALROZA.Common
{
	/// <summary>
	/// A range that connects a search hit to an annotation or field; ItemId is the annotation (or
	/// section) it belongs to, 0 for none.
	/// </summary>
	public interface IHitConnectorRange : IRange
	{
		int ItemId { get; set; }
	}
}
