namespace RALROZA.Common
{
	/// <summary>
	/// Whether the titles left open are opened again at start.
	/// </summary>
	public enum TitleReopenSetting
	{
		DontReopenTitles = 0,
		ReopenTitles = 1,
		AskEachTime = 2
	}
}
