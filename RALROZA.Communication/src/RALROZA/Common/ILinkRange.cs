namespace RALROZA.Common
{
	/// <summary>
	/// A range of a document that is the target of a link navigation.
	/// </summary>
	public interface ILinkRange : IRange
	{
		int DocId { get; set; }
	}
}
