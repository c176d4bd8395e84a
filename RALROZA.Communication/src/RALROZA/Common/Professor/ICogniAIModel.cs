namespace RALROZA.Common.Professor
{
	/// <summary>
	/// An AI model the professor chat can use, with its length and token limits.
	/// </summary>
	public interface ICogniAIModel
	{
		string Id { get; set; }

		string Name { get; set; }

		int MaxLength { get; set; }

		int TokenLimit { get; set; }
	}
}
