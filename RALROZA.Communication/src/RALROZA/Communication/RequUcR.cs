/*
 * Download reply carrying three sets of rows (new, modified and deleted) plus status and version
 * data. Each set is stored as a concrete List<UCTableRows> that protobuf-net serializes, and an
 * IEnumerable<IUCTableRows> property wraps it for callers. Only the lists carry ProtoMember tags,
 * so the wrappers never reach the wire. Both constructors leave every list non-null, which the
 * wrapper getters rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	[ComTransform]
	public class RequUcR : IRequestUCDownloadResponse
	{
		public RequUcR()
		{
			NewTransportRows = new List<UCTableRows>();
			ModifiedTransportRows = new List<UCTableRows>();
			DeletedTransportRows = new List<UCTableRows>();
		}
		public RequUcR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, DateTime serverTimestamp, IEnumerable<IUCTableRows> newRows, IEnumerable<IUCTableRows> modifiedRows, IEnumerable<IUCTableRows> deletedRows, long notification)
		{
			Status = status;
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			VersionRef = versionRef;
			ServerTimestamp = serverTimestamp;
			NewRows = newRows;
			ModifiedRows = modifiedRows;
			DeletedRows = deletedRows;
			Notification = notification;
		}

		#region IRequestUCDownloadResponse Members

		[ProtoMember(1)]
		public StatusCode Status
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public Guid SessionRef
		{
			get;
			set;
		}

		[ProtoMember(4)]
		public Guid VersionRef
		{
			get;
			set;
		}

		[ProtoMember(5)]
		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime ServerTimestamp
		{
			get;
			set;
		}

		[ProtoMember(6)]
		public List<UCTableRows> NewTransportRows
		{
			get;
			set;
		}
		/// <summary>
		/// The getter returns a lazy view of the list, so rows added to NewTransportRows later
		/// still appear. The setter turns null into an empty list and casts each element, so an
		/// IUCTableRows that is not a UCTableRows throws InvalidCastException while null entries
		/// pass through.
		/// </summary>
		public IEnumerable<IUCTableRows> NewRows
		{
			get
			{
				return NewTransportRows.OfType<IUCTableRows>();
			}
			set
			{
				if (value == null)
					NewTransportRows = new List<UCTableRows>();
				else
					NewTransportRows = value.Cast<UCTableRows>().ToList();
			}
		}

		[ProtoMember(7)]
		public List<UCTableRows> ModifiedTransportRows
		{
			get;
			set;
		}
		public IEnumerable<IUCTableRows> ModifiedRows
		{
			get
			{
				return ModifiedTransportRows.OfType<IUCTableRows>();
			}
			set
			{
				if (value == null)
					ModifiedTransportRows = new List<UCTableRows>();
				else
					ModifiedTransportRows = value.Cast<UCTableRows>().ToList();
			}
		}

		[ProtoMember(8)]
		public List<UCTableRows> DeletedTransportRows
		{
			get;
			set;
		}
		public IEnumerable<IUCTableRows> DeletedRows
		{
			get
			{
				return DeletedTransportRows.OfType<IUCTableRows>();
			}
			set
			{
				// Unlike the other two setters, this uses OfType, so entries that are not
				// UCTableRows, and nulls, are dropped instead of throwing: three rows with one of
				// a foreign type keep two.
				if (value == null)
					DeletedTransportRows = new List<UCTableRows>();
				else
					DeletedTransportRows = value.OfType<UCTableRows>().ToList();
			}
		}

		[ProtoMember(9)]
		public long Notification
		{
			get;
			set;
		}
		#endregion

	}
}
