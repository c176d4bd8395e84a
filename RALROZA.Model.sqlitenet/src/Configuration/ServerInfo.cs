/*
 * A sqlite-net row holding the last timestamp received from the server, with that time marked as
 * UTC.
 */
#pragma warning disable CS1591

using System;
using SQLite;
using RALROZA.Model.Attributes;
using RALROZA;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class ServerInfo : IServerInfo
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime LastServerTimestamp { get; set; }

        public ServerInfo()
        { }
    }
}

#pragma warning restore CS1591
