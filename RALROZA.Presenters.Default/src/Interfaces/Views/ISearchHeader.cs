namespace Interfaces.Views
{
	/// <summary>
	/// One search result header as the search views list it.
	/// </summary>
	public interface ISearchHeader
	{
	}
}
