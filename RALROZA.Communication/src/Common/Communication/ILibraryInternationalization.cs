namespace Common.Communication
{
	/// <summary>
	/// The texts and links of a library in one language.
	/// </summary>
	public interface ILibraryInternationalization
	{
		long TableId { get; }
	}
}
