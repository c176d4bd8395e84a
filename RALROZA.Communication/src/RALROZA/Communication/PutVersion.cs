/*
 * Registers a version of a title from a terminal: a name, a status code, metadata bytes and an
 * effective period, plus protocol and session ids. The two constructors differ only in where the
 * period comes from: one stamps it from the clock and the other takes it from the caller. The
 * period fields carry tags 8 and 9, after the metadata, so the tags do not follow the constructor
 * argument order.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class PutVersion : IPutVersion, IRequestPattern, ITerminalRequest
    {
        public PutVersion()
        {
        }

        public PutVersion(int protocolId, Guid sessionRef, Guid versionRef, Guid titleRef, string name, short versionStatus, byte[] metaData)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            TitleRef = titleRef;
            Name = name;
            // The short form starts the period now in UTC and ends it one year later; AddYears
            // keeps the month and day, moving a leap-day start to the last day of February.
            EffectiveStartDate = DateTime.UtcNow;
            EffectiveEndDate = EffectiveStartDate.AddYears(1);
            VersionStatus = versionStatus;
            MetaData = metaData;
        }

        public PutVersion(int protocolId, Guid sessionRef, Guid versionRef, Guid titleRef, string name, DateTime effectiveStartDate, DateTime effectiveEndDate, short versionStatus, byte[] metaData)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            TitleRef = titleRef;
            Name = name;
            EffectiveStartDate = effectiveStartDate;
            EffectiveEndDate = effectiveEndDate;
            VersionStatus = versionStatus;
            MetaData = metaData;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid VersionRef { get; set; }

        [ProtoMember(4)]
        public Guid TitleRef { get; set; }

        [ProtoMember(5)]
        public string Name { get; set; }

        [ProtoMember(6)]
        public short VersionStatus { get; set; }

        [ProtoMember(7)]
        public byte[] MetaData { get; set; }

        [ProtoMember(8)]
        public DateTime EffectiveStartDate { get; set; }

        [ProtoMember(9)]
        public DateTime EffectiveEndDate { get; set; }
    }
}
