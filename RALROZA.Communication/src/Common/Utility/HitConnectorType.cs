namespace Common.Utility
{
	/// <summary>
	/// What a hit connector range joins a search hit to: an annotation (the default) or a field
	/// range of the book.
	/// </summary>
	public enum HitConnectorType
	{
		Annotation = 0,
		Field = 1
	}
}
