namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestUCDownload, sent back as RequUcR.
	/// </summary>
	public interface IRequestUCDownloadResponse
	{
		StatusCode Status { get; }
		IEnumerable<IUCTableRows> DeletedRows { get; }
		IEnumerable<IUCTableRows> ModifiedRows { get; }
		IEnumerable<IUCTableRows> NewRows { get; }
		DateTime ServerTimestamp { get; }
	}
}
