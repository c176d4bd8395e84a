namespace Localization
{
    /// <summary>Common interface texts; PlatformInteractions.cs imports the class (using static) and uses none yet.</summary>
    public static class CommonInterface
    {
    }
}
