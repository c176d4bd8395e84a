using RALROZA.Common;
using RALROZA.Model;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetLibraryConfigRequest: the library configuration, its translations and about pages.
	/// </summary>
	public interface IGetLibraryConfigResponse
	{
		StatusCode Status { get; }
		ILibraryConfig LibraryConfig { get; }
		IEnumerable<ILibraryInternationalization> LibraryConfigInternationalizations { get; }
		IEnumerable<IAboutInfo> AboutInfos { get; }
	}
}
