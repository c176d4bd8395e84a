namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// Window options the platform applies itself.
    /// </summary>
    public interface INativeOptionsHandler
    {
        void ToggleFullScreen(bool fullScreen);
    }
}
