namespace RALROZA.Common
{
	/// <summary>
	/// Kind of an update instruction. The code spells each kind several ways; a row changed between two
	/// versions is also a Resurrect (fetched again), the collection keeps it with the modifications.
	/// </summary>
	public enum UpdateAction
	{
		Insert,
		Inserted = Insert,
		Delete,
		Deleted = Delete,
		Deletion = Delete,
		Modify,
		Modified = Modify,
		Modification = Modify,
		Update = Modify,
		Resurrect = Modify
	}
}
