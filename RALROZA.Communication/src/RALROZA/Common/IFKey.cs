namespace RALROZA.Common
{
	/// <summary>
	/// A foreign key of a user content row: the table it points into and the RowUID of the row there.
	/// </summary>
	public interface IFKey
	{
		TableRef TableReference { get; }

		string RowUID { get; }
	}
}
