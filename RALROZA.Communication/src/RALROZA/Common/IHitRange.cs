namespace RALROZA.Common
{
	/// <summary>
	/// A range of a document that a search hit covers; ItemId is the hit it belongs to.
	/// </summary>
	public interface IHitRange : IRange
	{
		int ItemId { get; set; }
	}
}
