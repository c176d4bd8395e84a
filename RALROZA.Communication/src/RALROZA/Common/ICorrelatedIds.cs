namespace RALROZA.Common
{
	/// <summary>
	/// One book row on the wire: its primary key and its serialized model under each table it belongs to
	/// (null for a table it does not hold).
	/// </summary>
	public interface ICorrelatedIds
	{
		int Id { get; }

		byte[] this[TableRef tableReference] { get; }
	}
}
