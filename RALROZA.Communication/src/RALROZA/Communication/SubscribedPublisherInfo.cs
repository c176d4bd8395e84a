/*
 * Groups the titles a publisher offers: subscribed titles, user-uploaded titles as SubscribedInfo,
 * and user-uploaded title records. Each is stored in a tagged concrete list for protobuf-net and
 * exposed through an untagged interface-typed property. Setters rebuild the list with OfType, so
 * entries of other implementing types and nulls are dropped. TotalTitles is a stored number, not
 * derived from the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;


namespace RALROZA.Communication
{
	[ProtoContract]
	[ComTransform]
	public class SubscribedPublisherInfo : ISubscribedPublisherInfo
	{
		public SubscribedPublisherInfo()
		{
			_Titles = new List<SubscribedInfo>();
			_UserUploadedTitles = new List<SubscribedInfo>();
			_UserUploadedTitleInfos = new List<UserUploadedTitle>();
		}
		/// <summary>
		/// Copies another ISubscribedPublisherInfo. The lists are new, but their SubscribedInfo
		/// elements are the same object references, so changing one through either instance shows
		/// in both.
		/// </summary>
		public SubscribedPublisherInfo(ISubscribedPublisherInfo pubInfo)
		{
			Name = pubInfo.Name;
			PublisherRef = pubInfo.PublisherRef;
			Titles = pubInfo.Titles;
			TotalTitles = pubInfo.TotalTitles;
			UserUploadedTitles = pubInfo.UserUploadedTitles;
			UserUploadedTitleInfos = pubInfo.UserUploadedTitleInfos;
		}
		/// <summary>
		/// TotalTitles is not set here and stays 0, whatever number of titles is passed.
		/// </summary>
		public SubscribedPublisherInfo(Guid publisherRef, string name, IEnumerable<ISubscribedInfo> subscribedTitles, IEnumerable<ISubscribedInfo> userUploadedTitles, IEnumerable<IUserUploadedTitle> userUploadedTitleInfos)
		{
			PublisherRef = publisherRef;
			Name = name;
			Titles = subscribedTitles;
			UserUploadedTitles = userUploadedTitles;
			UserUploadedTitleInfos = userUploadedTitleInfos;
		}
		#region ISubscribedPublisherInfo Members
		[ProtoMember(1)]
		public Guid PublisherRef
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public string Name
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public List<SubscribedInfo> _Titles
		{
			get;
			set;
		}
		/// <summary>
		/// Returns null only if _Titles itself was assigned null; otherwise it returns a lazy view
		/// over the list.
		/// </summary>
		public IEnumerable<ISubscribedInfo> Titles
		{
			get
			{
				if (_Titles != null)
					return _Titles.OfType<ISubscribedInfo>();
				return null;
			}
			set
			{
				if (value == null)
					_Titles = new List<SubscribedInfo>();
				else
					_Titles = value.OfType<SubscribedInfo>().ToList();
			}
		}

		[ProtoMember(4)]
		public int TotalTitles
		{
			get;
			set;
		}
		[ProtoMember(5)]
		public List<SubscribedInfo> _UserUploadedTitles
		{
			get;
			set;
		}
		public IEnumerable<ISubscribedInfo> UserUploadedTitles
		{
			get
			{
				if (_UserUploadedTitles != null)
					return _UserUploadedTitles.OfType<ISubscribedInfo>();
				return null;
			}
			set
			{
				if (value == null)
					_UserUploadedTitles = new List<SubscribedInfo>();
				else
					_UserUploadedTitles = value.OfType<SubscribedInfo>().ToList();
			}
		}

		[ProtoMember(6)]
		public List<UserUploadedTitle> _UserUploadedTitleInfos
		{
			get;
			set;
		}
		public IEnumerable<IUserUploadedTitle> UserUploadedTitleInfos
		{
			get
			{
				if (_UserUploadedTitleInfos != null)
					return _UserUploadedTitleInfos.OfType<IUserUploadedTitle>();
				return null;
			}
			set
			{
				if (value == null)
					_UserUploadedTitleInfos = new List<UserUploadedTitle>();
				else
					_UserUploadedTitleInfos = value.OfType<UserUploadedTitle>().ToList();
			}
		}
		#endregion
	}
}
