namespace RALROZA.Common
{
	/// <summary>
	/// What every update instruction tells: the table whose row it changes.
	/// </summary>
	public interface ICommonUpdateInstruction
	{
		TableRef TableId { get; }
	}
}
