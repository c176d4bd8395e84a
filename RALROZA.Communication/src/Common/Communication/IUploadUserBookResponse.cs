using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IUploadUserBook.
	/// </summary>
	public interface IUploadUserBookResponse
	{
		StatusCode Status { get; }
	}
}
