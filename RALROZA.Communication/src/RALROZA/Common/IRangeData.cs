namespace RALROZA.Common
{
	/// <summary>
	/// A text span: a start and an end, each a term index and a character index.
	/// </summary>
	public interface IRangeData
	{
		int StartTermIndex { get; }
		int StartCharacterIndex { get; }
		int EndTermIndex { get; }
		int EndCharacterIndex { get; }
	}
}
