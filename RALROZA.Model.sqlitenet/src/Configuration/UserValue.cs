/*
 * A sqlite-net row linking a user id to a device GUID, kept as indexed text. DeviceGuid parses
 * that text and throws while it is unset.
 */
#pragma warning disable CS1591

using System;
using SQLite;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class UserValue
    {
        [Indexed]
        public String deviceGuid { get; set; }

        [Ignore]
        public Guid DeviceGuid
        {
            get { return Guid.Parse(this.deviceGuid); }
            set { this.deviceGuid = value.ToString(); }
        }
        public int userId { get; set; }
    }
}

#pragma warning restore CS1591
