namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Level of a log line the front end sends through application/logInfo.
    /// </summary>
    public enum LogType
    {
        DEBUG = 0,
        INFO,
        WARN,
        ERROR,
        FATAL
    }
}
