namespace Common.Communication
{
	/// <summary>
	/// Answer to IPostChatRequest when it comes back whole rather than streamed.
	/// </summary>
	public interface IPostChatResponse
	{
	}
}
