namespace RALROZA.Common
{
	/// <summary>
	/// Values of IUserUploadedTitle.UploadState (a short on the wire and in the table), held as short
	/// constants so that the state compares with them directly. A title is still being processed by the
	/// server until it reaches Completed; Configuration.HandleProcessingUserUploadedTitles writes it.
	/// </summary>
	public static class EnumUserUploadedTitleState
	{
		/// <summary>
		/// The server has finished the title.
		/// </summary>
		public const short Completed = 4;

		/// <summary>
		/// The title is finished and waits for an update of its book.
		/// </summary>
		public const short PendingUpdate = 5;
	}
}
