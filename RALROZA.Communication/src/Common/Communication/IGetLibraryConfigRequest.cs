using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the configuration of the library of a brand.
	/// </summary>
	public interface IGetLibraryConfigRequest : ITerminalRequest
	{
	}
}
