/*
 * Title data for a single title, serialized by protobuf-net. Tags 1 to 13 match those
 * SubscribedInfo uses for the same values. IsConditionallyLicensed and TitleName are tagged 14 and
 * 15 here, versus 18 and 19 there, where 14 to 17 carry product data. Versions are kept in the
 * tagged _Versions list of VersInfo and exposed through the untagged Versions property.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROZA.Common;
using ProtoBuf;


namespace RALROZA.Communication
{
	[ProtoContract]
	[ComTransform]
	public class TitleInf : ITitleInfo
	{
		public TitleInf()
		{
			_Versions = new List<VersInfo>();
		}
		/// <summary>
		/// Unlike SubscribedInfo's constructor, this stores the splash arrays as passed, so null
		/// stays null; NumberOfUses starts at 0.
		/// </summary>
		public TitleInf(Guid titleRef, byte[] splashpageLandscape, byte[] splashpagePortrait, DateTime startDate, DateTime endDate, int offlineAccessDuration, short durationType, int offlineLogins, short contentPermissions, bool accessAfterExpiration, IEnumerable<IVersionInfo> versions, string titleName)
		{
			TitleRef = titleRef;
			SplashpageLandscape = splashpageLandscape;
			SplashpagePortrait = splashpagePortrait;
			StartDate = startDate;
			EndDate = endDate;
			NumberOfUses = 0;
			OfflineAccessDuration = offlineAccessDuration;
			DurationType = durationType;
			OfflineLogins = offlineLogins;
			ContentPermissions = contentPermissions;
			AccessAfterExpiration = accessAfterExpiration;
			Versions = versions;
			TitleName = titleName;
		}
		/// <summary>
		/// Builds title data from subscription data. Splash arrays are shared by reference and
		/// NumberOfUses is reset to 0. IsConditionallyLicensed and OfflineTimeDurationElapsed are
		/// not copied, leaving false and DateTime.MinValue.
		/// </summary>
		public TitleInf(ISubscribedInfo subInfo)
		{
			TitleRef = subInfo.TitleRef;
			SplashpageLandscape = subInfo.SplashpageLandscape;
			SplashpagePortrait = subInfo.SplashpagePortrait;
			StartDate = subInfo.StartDate;
			EndDate = subInfo.EndDate;
			NumberOfUses = 0;
			OfflineAccessDuration = subInfo.OfflineAccessDuration;
			DurationType = subInfo.DurationType;
			OfflineLogins = subInfo.OfflineLogins;
			ContentPermissions = subInfo.ContentPermissions;
			AccessAfterExpiration = subInfo.AccessAfterExpiration;
			Versions = subInfo.Versions;
			TitleName = subInfo.TitleName;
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
		public int OfflineLogins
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
		[ProtoMember(13)]
		public DateTime OfflineTimeDurationElapsed
		{
			get;
			set;
		}

		[ProtoMember(14)]
		public bool IsConditionallyLicensed
		{
			get;
			set;
		}
		#endregion
		#region ITitleInfo Members
		[ProtoMember(15)]
		public string TitleName
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// The setter keeps only VersInfo instances, dropping nulls and other IVersionInfo types;
		/// the getter returns null only if _Versions was assigned null.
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
	}
}
