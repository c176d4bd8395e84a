using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IDeleteUserTitle.
	/// </summary>
	public interface IDeleteUserTitleResponse
	{
		StatusCode Status { get; }
	}
}
