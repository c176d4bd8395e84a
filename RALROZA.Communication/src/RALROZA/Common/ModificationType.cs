namespace RALROZA.Common
{
	/// <summary>
	/// The kind of change a queued user-content action makes. The model writes ADD/UPDATE/DELETE,
	/// the sync code reads New/Modified/Deleted (Delete, D): each spelling is an alias of one value.
	/// </summary>
	public enum ModificationType
	{
		ADD = 1,
		New = ADD,

		UPDATE = 2,
		Modified = UPDATE,

		DELETE = 3,
		Delete = DELETE,
		Deleted = DELETE,
		D = DELETE
	}
}
