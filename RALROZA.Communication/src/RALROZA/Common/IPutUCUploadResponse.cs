namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutUCUpload, sent back as PutUcR.
	/// </summary>
	public interface IPutUCUploadResponse
	{
		StatusCode Status { get; }
		Guid SessionRef { get; set; }
		Guid VersionRef { get; set; }
		DateTime ServerTimestamp { get; }
	}
}
