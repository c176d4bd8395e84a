namespace RALROZA.Common
{
	/// <summary>
	/// State of an item the reader creates and sends to the server (a new global note is New). No
	/// number is fixed by the code.
	/// </summary>
	public enum ItemState : short
	{
		New = 0
	}
}
