namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestMigratableUCDownload, sent back as RequestMigratableUCResponse.
	/// </summary>
	public interface IRequestMigratableUCDownloadResponse
	{
		StatusCode Status { get; }
		IEnumerable<IUCTableRows> DeletedRows { get; }
		IEnumerable<IUCTableRows> NewRows { get; }
		IEnumerable<IUCTableRows> ModifiedRows { get; }
		Guid VersionRef { get; }
	}
}
