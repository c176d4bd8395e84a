namespace RALROZA.Interfaces
{
	/// <summary>
	/// Creates, opens and removes the book databases of a version.
	/// </summary>
	public interface IBookClassFactory
	{
	}
}
