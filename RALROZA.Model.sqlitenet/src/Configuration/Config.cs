/*
 * SQLite row pairing an integer id with a raw byte value, plus a device Guid stored as its string
 * form; reading DeviceGuid before deviceGuid is set throws, because neither constructor sets it.
 */
using System;
using RALROZA.Model.Interfaces.Configuration;
using Utility;
using SQLite;
using RALROZA.Common;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class Config : IConfig
    {
        public Config() : this(0, null) { }

        public Config(int id, byte[] newValue)
        {
            Id = id;
            Value = newValue;
        }

        [Preserve()]
        public int Id { get; set; }

        [Preserve()]
        public byte[] Value { get; set; }

        public string deviceGuid { get; set; }

        [Ignore]
        public Guid DeviceGuid { get { return Guid.Parse(deviceGuid); } set { deviceGuid = value.ToString(); } }
    }
}
