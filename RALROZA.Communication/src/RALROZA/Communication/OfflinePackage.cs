/*
 * Bundle sent as one protobuf message. It holds a manifest, a login response, key file entries,
 * per-title community items and per-title version references.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using RALROZA.Model;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class OfflinePackage
	{
		[ProtoMember(1)]
		public RequSubscribedR Manifest { get; set; }

        [ProtoMember(2)]
		public ProvLoginResponse UserPackage { get; set; }
                
        [ProtoMember(3)]
		public List<RequFileR> KeyEntries { get; set; }

        [ProtoMember(4)]
        public List<CommunityPackage> CommunityItems { get; set; }

        [ProtoMember(5)]
        public List<BookManifest> BookManifest { get; set; }

        /// <summary>
        /// The lists start empty, so callers can add to them at once. protobuf-net appends incoming
        /// items to these same lists.
        /// </summary>
        public OfflinePackage()
        {
			KeyEntries = new List<RequFileR>();
			CommunityItems = new List<CommunityPackage>();
			BookManifest = new List<BookManifest>();
        }
	}

	/// <summary>
	/// Pairs a title with one version of it, both given by Guid.
	/// </summary>
	[ProtoContract]
	public class BookManifest
	{
		[ProtoMember(1)]
		public Guid VersionRef { get; set; }
		[ProtoMember(2)]
		public Guid TitleRef { get; set; }
	}

    /// <summary>
    /// Groups a title's form submissions and their attachments under that title's Guid.
    /// </summary>
    [ProtoContract]
    public class CommunityPackage
    {
        [ProtoMember(1)]
        public Guid TitleRef { get; set; }

        [ProtoMember(2)]
        public global::Communication.DTO.PutUserFormsDownloadResponse Submissions { get; set; }

        [ProtoMember(3)]
        public List<UserFormSubmissionAttachment> AttachmentResponses { get; set; }

        public CommunityPackage()
        {
            AttachmentResponses = new List<UserFormSubmissionAttachment>();
        }
    }
}
