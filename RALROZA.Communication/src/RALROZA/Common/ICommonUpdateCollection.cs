namespace RALROZA.Common
{
	/// <summary>
	/// The update instructions that lead from one version of a book to the next.
	/// </summary>
	public interface ICommonUpdateCollection
	{
	}
}
