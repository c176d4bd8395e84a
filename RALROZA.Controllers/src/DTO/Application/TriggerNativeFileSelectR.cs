/*
 * Holds one string, SelectedFilePath, the same type that
 * IPlatformFactory.TriggerNativeFileSelector returns.
 */
namespace RALROZA.Controllers.DTO.Application;

public class TriggerNativeFileSelectR
{
    public string SelectedFilePath
    {
        get;
        set;
    }
}
