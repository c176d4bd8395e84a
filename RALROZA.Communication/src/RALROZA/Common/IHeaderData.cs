namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a table of contents header: id, text, parent and number of children.
	/// </summary>
	public interface IHeaderData : IIntValuePairData
	{
		int Parent { get; }
		int Document { get; }
		int ChildCount { get; }
	}
}
