namespace RALROZA.Common.Professor
{
	/// <summary>
	/// An AI model the server offers for the professor chat.
	/// </summary>
	public interface IChatModel
	{
	}
}
