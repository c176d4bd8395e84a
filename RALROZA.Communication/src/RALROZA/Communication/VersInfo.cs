/*
 * Defines a protobuf message carrying a version reference Guid, a metadata byte array and a short
 * status. There are three constructors: an empty one, one copying from an IVersionInfo, and one
 * taking the three values directly.
 */
using ProtoBuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RALROZA.Common;
using System.Dynamic;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class VersInfo : IVersionInfo
	{
		/// <summary>
		/// A public parameterless constructor lets callers and the serializer create an instance
		/// and fill its properties afterwards.
		/// </summary>
		public VersInfo()
		{ }

		public VersInfo(IVersionInfo versionInfo)
		{
			VersionRef = versionInfo.VersionRef;
			MetaData = versionInfo.MetaData;
			VersionStatus = versionInfo.VersionStatus;
		}

		/// <summary>
		/// No clone is made; the passed metaData array is stored as given.
		/// </summary>
		public VersInfo(Guid versionRef, byte[] metaData, short versionStatus)
		{
			VersionRef = versionRef;
			MetaData = metaData;
			VersionStatus = versionStatus;
		}

		[ProtoMember(1)] public Guid VersionRef { get; set; }
		[ProtoMember(2)] public byte[] MetaData { get; set; }
		[ProtoMember(3)] public short VersionStatus { get; set; }
	}
}
