using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IRequestAccessCheckRequest, sent back as RequAccessCheckR.
	/// </summary>
	public interface IRequestAccessCheckResponse
	{
		StatusCode Status { get; }
	}
}
