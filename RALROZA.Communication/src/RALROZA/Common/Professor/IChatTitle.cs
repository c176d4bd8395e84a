namespace RALROZA.Common.Professor
{
	/// <summary>
	/// A title the server has prepared for the professor chat.
	/// </summary>
	public interface IChatTitle
	{
	}
}
