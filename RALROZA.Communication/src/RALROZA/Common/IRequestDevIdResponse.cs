namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestDevId, sent back as RequDevIdR.
	/// </summary>
	public interface IRequestDevIdResponse
	{
		StatusCode Status { get; }
		Guid DeviceId { get; }
	}
}
