using RALROZA.Model.Interfaces.ComPipeline;

namespace RALROZA.Interfaces
{
	/// <summary>
	/// The platform's access to the app's data folder: paths are built from parts below its root,
	/// and content databases are opened there with their key.
	/// </summary>
	public interface IFileManager
	{
		bool ConfirmPath(params string[] parts);

		string CopyToPath(string originalPath, params string[] parts);

		string CreatePath(params string[] parts);

		IComPipeLine NewContentStorage(string newKey, params string[] parts);

		IComPipeLine NewContentStorage(string newKey, string pathToFile);
	}
}
