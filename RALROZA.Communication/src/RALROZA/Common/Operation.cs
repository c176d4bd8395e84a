namespace RALROZA.Common
{
	/// <summary>
	/// A user operation reported to the server through PutOp, with its arguments as JSON.
	/// Download is sent when a download starts, DownloadTitle when it has completed.
	/// </summary>
	public enum Operation
	{
		OpenSession = 0,
		Open = 1,
		Download = 2,
		DownloadTitle = 3,
		DownloadPatch = 4,
		UploadUserContent = 5
	}
}
