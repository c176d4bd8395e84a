using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A version of a title: its Guid, its VersionMeta as protobuf bytes and its VersionStatus as a short.
	/// </summary>
	public interface IVersionInfo
	{
		Guid VersionRef { get; }

		byte[] MetaData { get; }

		short VersionStatus { get; }
	}
}
