/*
 * Wire form of a visited external website in the history. The id, path and row key go out as
 * fields 1 to 3, and CreationDate goes out as text in field 4. It refers to no other rows, so its
 * key list is a shared empty one.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class ExternalHistoryWebsiteData : IExternalHistoryWebsiteData
	{
		public ExternalHistoryWebsiteData() { }

		public ExternalHistoryWebsiteData(IExternalHistoryWebsiteData data)
		{
			//Id is transorted to HistoryWebsites data.
			Id = data.Id;
			Path = data.Path;
			RowUID = data.RowUID;
			CreationDate = data.CreationDate;
		}

		[ProtoMember(1)]
		public int Id { get; set; }
		[ProtoMember(2)]
		public string Path { get; set; }
		[ProtoMember(3)]
		public string RowUID { get; set; }

		private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		[ProtoMember(4)]
		public string VirtualCreationDate
		{
			get { return Utils.ToDateString(CreationDate); }
			set { CreationDate = Utils.FromDateString(value); }
		}
		public DateTime CreationDate
		{
			get; set;
		}
	}
}
