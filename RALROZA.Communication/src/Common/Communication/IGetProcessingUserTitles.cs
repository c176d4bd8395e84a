using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the books the user uploaded that the server still processes.
	/// </summary>
	public interface IGetProcessingUserTitles : ITerminalRequest
	{
	}
}
