namespace RALROZA.Common.Professor
{
	/// <summary>
	/// One message of an AI chat: who wrote it (role) and its text.
	/// </summary>
	public interface IChatMessage
	{
		string Role { get; set; }

		string Content { get; set; }
	}
}
