/*
 * Holds a download's progress both as a row and as one comma-separated string. The string
 * constructor reads the parts in a fixed order, and ToString writes them in that same order, so
 * any change to one must be matched in the other. Byte data travels as Base64, and the table
 * reference is sent as the eight bytes of its UInt64 value. DownloadType and _LastTableId are
 * typed views over the stored downloadType integer and LastTableId.
 */
#pragma warning disable CS1591
using System;
using System.Linq;
using System.Text;
using SQLite;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class DownloadState : IDownloadStateInfoLocal
    {
        
        public DownloadState()
        {
        }

        public DownloadState(string stringDownload)
        {
            string[] splits = stringDownload.Split(',');
            // At least nine parts are needed. The tenth, ContentLength, is optional, so a
            // nine-part string still parses and leaves ContentLength at 0.
            if (splits.Length < 9)
            {
                throw new Exception("This download state does not have enough parts... Value was: " + stringDownload);
            }
            int _intValue;
            if (int.TryParse(splits[0], out _intValue))
            {
                VersionId = _intValue;
            }
            else
            {
                throw new ArgumentException("Could not pull version ID with value " + splits[0]);
            }

            long _longValue;

            if (long.TryParse(splits[1], out _longValue))
            {
                LastCoveredRange = _longValue;
            }
            else
            {
                throw new ArgumentException("Could not pull LastCoveredRange with value " + splits[1]);
            }

            if (long.TryParse(splits[2], out _longValue))
            {
                RowCTR = _longValue;
            }
            else
            {
                throw new ArgumentException("Could not pull RowCTR with value " + splits[2]);
            }

            if (long.TryParse(splits[3], out _longValue))
            {
                RowTotal = _longValue;
            }
            else
            {
                throw new ArgumentException("Could not pull RowTotal with value " + splits[3]);
            }

            // Unlike the numeric parts, these fields skip TryParse. Bad text throws straight from
            // bool.Parse, Convert.FromBase64String or BitConverter, which needs at least eight
            // decoded bytes.
            IsPaused = bool.Parse(splits[4]);
            // BitConverter uses the machine's byte order both here and in ToString, so the bytes
            // round-trip on the same platform.
            LastTableId = (TableRef)BitConverter.ToUInt64(Convert.FromBase64String(splits[5]), 0);
            FromVersion = splits[6];

            if (int.TryParse(splits[7], out _intValue))
            {
                downloadType = _intValue;
            }
            else
            {
                throw new ArgumentException("Could not pull downloadType with value " + splits[7]);
            }

            // An empty part decodes to an empty array. This is what ToString writes when
            // ServerByteInstructions is null, so null comes back as empty.
            ServerByteInstructions = Convert.FromBase64String (splits [8]);

            // If the tenth part is missing or is not a number, ContentLength keeps its default of
            // 0.
            if (splits.Length > 9 && long.TryParse(splits [9], out _longValue))
				ContentLength = _longValue;
            
                 
        }

        /// <summary>
        /// Always writes ten parts. For example, VersionId 3, LastCoveredRange 100, RowCTR 5 and
        /// RowTotal 20 with IsPaused false start as "3,100,5,20,False,". A null FromVersion is
        /// written as an empty part and is read back as an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", new object[]
            {
                VersionId,
                LastCoveredRange,
                RowCTR,
                RowTotal,
                IsPaused,
                Convert.ToBase64String(BitConverter.GetBytes((ulong)this.LastTableId)),
                FromVersion,
                downloadType,
                ServerByteInstructions == null ? "" : Convert.ToBase64String(ServerByteInstructions),
                ContentLength
            });
        }

        public int VersionId { get; set; }
        public byte[] ServerByteInstructions { get; set; }
        public long LastCoveredRange { get; set; }
        public long RowCTR { get; set; }
        public long RowTotal { get; set; }
        public bool IsPaused { get; set; }

	    public TableRef LastTableId { get; set; }

        /// <summary>
        /// Byte form of LastTableId, made of the eight bytes of its UInt64 value.
        /// </summary>
        public byte[] _LastTableId
        {
            get {
                return BitConverter.GetBytes((UInt64)this.LastTableId);
            }
            set {
                // Null, or any length other than eight bytes, resets LastTableId to 0 instead of
                // throwing.
                this.LastTableId = (TableRef)(value == null || value.Length != 8 ? (UInt64)0 : BitConverter.ToUInt64(value, 0));
            }
        }
        public string FromVersion { get; set; }
        public int downloadType { get; set; }
        /// <summary>
        /// Enum view over downloadType with no column of its own. Casting allows values that have
        /// no named member.
        /// </summary>
        [Ignore]
        public DownloadType DownloadType { 
            get { return (DownloadType)this.downloadType; }
            set { this.downloadType = (int)value; }
        }

        public long ContentLength { get; set; }
        

    }
}
#pragma warning restore CS1591
