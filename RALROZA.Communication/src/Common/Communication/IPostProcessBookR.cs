using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPostProcessBook.
	/// </summary>
	public interface IPostProcessBookR
	{
		StatusCode Status { get; }
	}
}
