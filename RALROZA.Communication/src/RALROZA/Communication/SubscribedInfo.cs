/*
 * Subscription details for one title, joining title data (dates, offline limits, permissions,
 * versions, splash images) with product data, serialized by protobuf-net under tags 1 to 19.
 * Versions are held in the tagged _Versions list of VersInfo, and the untagged Versions property
 * exposes them as IVersionInfo. The parameterized constructor starts splash images as empty arrays
 * and NumberOfUses at zero. Recurring, IsConditionallyLicensed and OfflineTimeDurationElapsed are
 * not set there and keep false, false and DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using ProtoBuf;


namespace RALROZA.Communication
{
	[ProtoContract]
	[ComTransform]
	public class SubscribedInfo : ISubscribedInfo, ITitleInfo
	{
		public SubscribedInfo()
		{
			_Versions = new List<VersInfo>();
		}

		public SubscribedInfo(Guid titleRef, DateTime startDate, DateTime endDate, int offlineAccessDuration, short durationType, int offlineLogins, short contentPermissions, bool accessAfterExpiration, IEnumerable<IVersionInfo> versions, string productName, string masterCode, string productCode, string titleName)
		{
			TitleRef = titleRef;
			SplashpageLandscape = new byte[0];
			SplashpagePortrait = new byte[0];
			StartDate = startDate;
			EndDate = endDate;
			NumberOfUses = 0;
			OfflineAccessDuration = offlineAccessDuration;
			DurationType = durationType;
			OfflineLogins = offlineLogins;
			ContentPermissions = contentPermissions;
			AccessAfterExpiration = accessAfterExpiration;
			Versions = versions;
			ProductName = productName;
			MasterCode = masterCode;
			ProductCode = productCode;
			TitleName = titleName;
		}
		#region ITitleInfo Members
		[ProtoMember(1)]
		public Guid TitleRef
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public byte[] SplashpageLandscape
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public byte[] SplashpagePortrait
		{
			get;
			set;
		}

		[ProtoMember(4)]
		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime StartDate
		{
			get;
			set;
		}

		[ProtoMember(5)]
		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime EndDate
		{
			get;
			set;
		}

		[ProtoMember(6)]
		public int NumberOfUses
		{
			get;
			set;
		}

		[ProtoMember(7)]
		public int OfflineAccessDuration
		{
			get;
			set;
		}

		[ProtoMember(8)]
		public short DurationType
		{
			get;
			set;
		}

		[ProtoMember(9)]
		public  int OfflineLogins
		{
			get;
			set;
		}

		[ProtoMember(10)]
		public short ContentPermissions
		{
			get;
			set;
		}

		[ProtoMember(11)]
		public bool AccessAfterExpiration
		{
			get;
			set;
		}

		[ProtoMember(12)]
		public List<VersInfo> _Versions
		{
			get;
			set;
		}
		/// <summary>
		/// Tag 13 sits between _Versions and the ISubscribedInfo members; the untagged Versions
		/// property below takes no tag, so numbering continues at 14.
		/// </summary>
		[ProtoMember(13)]
		public DateTime OfflineTimeDurationElapsed
		{
			get;
			set;
		}

		/// <summary>
		/// The getter yields null only if _Versions was assigned null directly. The setter keeps
		/// only VersInfo instances, so other IVersionInfo implementations and nulls are dropped;
		/// for example, three versions with one of another type store two.
		/// </summary>
		public IEnumerable<IVersionInfo> Versions
		{
			get
			{
				if (_Versions != null)
					return _Versions.OfType<IVersionInfo>();

				return null;
			}
			set
			{
				if (value == null)
					_Versions = new List<VersInfo>();
				else
					_Versions = value.OfType<VersInfo>().ToList();
			}
		}
		#endregion
		#region ISubscribedInfo Members
		[ProtoMember(14)]
		public string ProductName
		{
			get;
			set;
		}

		[ProtoMember(15)]
		public string MasterCode
		{
			get;
			set;
		}

		[ProtoMember(16)]
		public string ProductCode
		{
			get;
			set;
		}

		[ProtoMember(17)]
		public bool Recurring
		{
			get;
			set;
		}
		#endregion
		#region ISubscribedInfo Members

		[ProtoMember(18)]
		public bool IsConditionallyLicensed
		{
			get;
			set;
		}
		#endregion
		#region ISubscribedInfo Members
		[ProtoMember(19)]
		public string TitleName
		{
			get;
			set;
		}
		#endregion
	}
}
