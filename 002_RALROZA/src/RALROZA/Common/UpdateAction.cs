namespace RALROZA.Common
{
	/// <summary>
	/// Kind of an update instruction. The code spells each kind several ways;
	/// Resurrect brings back a row that an earlier version deleted.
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
		Resurrect
	}
}
