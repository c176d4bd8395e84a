namespace RALROZA.Common
{
	/// <summary>
	/// Kind of a reading history entry. None is no filter: the whole history.
	/// </summary>
	public enum HistoryType
	{
		None = 0,
		AppClosure = 1,
		ExternalWebsiteClick = 2,
		LinkClick = 3,
		Navigation = 4,
		ResourceClick = 5,
		ScrubClick = 6,
		SearchPerformed = 7,
		SearchResultNavigation = 8,
		FINGER = 9
	}
}
