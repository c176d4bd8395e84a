namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Language of the interface; User follows the device.
    /// </summary>
    public enum Languages
    {
        User = 0,
        Language_ENG = 1,
        Language_FRA = 2
    }
}
