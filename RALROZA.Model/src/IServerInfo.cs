using System;

namespace RALROZA.Model
{
    /// <summary>
    /// The last timestamp the server sent.
    /// </summary>
    public interface IServerInfo
    {
        DateTime LastServerTimestamp { get; set; }
    }
}
