using System;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The device this app is installed on, known to the server by its guid.
    /// </summary>
    public interface IDevice
    {
        Guid DeviceGuid { get; set; }
    }
}
