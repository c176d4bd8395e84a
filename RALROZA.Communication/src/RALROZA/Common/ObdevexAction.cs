namespace RALROZA.Common
{
	/// <summary>
	/// What a batch of an endless list asks for. Content and history lists page with Append and
	/// Prepend (Unkown, the default, pages forward), search results with InitialLoad, AppendHeads and
	/// PrependHeads, library titles with First, Next, Previous (Prev) and Publisher; Navigate marks a
	/// batch built around a navigation target.
	/// </summary>
	public enum ObdevexAction
	{
		Unkown = 0,
		Append,
		Prepend,
		InitialLoad,
		AppendHeads,
		PrependHeads,
		Navigate,
		First,
		Next,
		Previous,
		Prev = Previous,
		Publisher
	}
}
