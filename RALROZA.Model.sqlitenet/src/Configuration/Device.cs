/*
 * A sqlite-net row for a device with an auto-incremented id. It stores the device GUID as text in
 * DeviceRef and exposes it as a Guid through an unmapped property.
 */
#pragma warning disable CS1591
using System;
using SQLite;
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class Device : IDevice
    {
		public Device() 
		{
		}

        [PrimaryKey]
        [AutoIncrement]
        public int id { get; set; }
		public String DeviceRef { get; set; }

        [Ignore]
        public Guid DeviceGuid
        {
            // Guid.Parse throws if DeviceRef is null or is not GUID text, so set one of the two
            // before reading.
            get
            {
                return Guid.Parse(this.DeviceRef);
            }
            set
            {
                this.DeviceRef = value.ToString();
            }
        }

        
    }
}
#pragma warning restore CS1591
