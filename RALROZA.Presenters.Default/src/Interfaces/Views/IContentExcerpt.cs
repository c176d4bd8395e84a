namespace Interfaces.Views
{
	/// <summary>
	/// One piece of an excerpt shown in search results and print previews: its text and whether it
	/// is the highlighted (hit or annotated) part.
	/// </summary>
	public interface IContentExcerpt
	{
		string Content { get; set; }

		bool IsHighlight { get; set; }
	}
}
