namespace Common.Utility
{
	/// <summary>
	/// Key of a stored (type, user) value pair of the configuration. The book-open counter is written
	/// as SYSTEM (LibraryHandler) and read as BookOpens (ReaderApplication): one value.
	/// </summary>
	public enum ConfigPairType
	{
		SYSTEM,
		BookOpens = SYSTEM,
		SyncLastUpdated
	}
}
