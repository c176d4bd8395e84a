namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The resources listed on the about page.
    /// </summary>
    public interface IAboutListResources
    {
        string Content { get; set; }
    }
}
