using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request to delete the reading history of the user for one version of a book.
	/// </summary>
	public interface IDeleteHistory : ITerminalRequest
	{
	}
}
