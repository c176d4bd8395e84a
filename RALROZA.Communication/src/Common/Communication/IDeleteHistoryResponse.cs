using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IDeleteHistory.
	/// </summary>
	public interface IDeleteHistoryResponse
	{
		StatusCode Status { get; }
	}
}
