namespace RALROZA.Common
{
	/// <summary>
	/// One instruction of an update from one version of a book to the next: a row of the table
	/// (TableId) to insert, delete or modify, by its id in the source and in the target book.
	/// </summary>
	public interface IUpdateInstruction : ICommonUpdateInstruction
	{
		int rowSourceId { get; set; }

		int rowTargetId { get; set; }
	}
}
