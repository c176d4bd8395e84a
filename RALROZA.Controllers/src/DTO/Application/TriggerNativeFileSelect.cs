/*
 * Holds title, default extension and filter strings, matching the three parameters of
 * IPlatformFactory.TriggerNativeFileSelector.
 */
namespace RALROZA.Controllers.DTO.Application;


public class TriggerNativeFileSelect
{
    public string Title
    {
        get;
        set;
    }

    public string DefaultExtension
    {
        get;
        set;
    }

    public string Filter
    {
        get;
        set;
    }
}
