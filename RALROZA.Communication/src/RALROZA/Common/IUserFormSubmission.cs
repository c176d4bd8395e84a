using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A reader's filled-in form, with its review state.
	/// </summary>
	public interface IUserFormSubmission
	{
		long TableId { get; }

		Guid TableGuid { get; set; }

		long UserId { get; set; }

		long UserFormDefinitionId { get; set; }

		long? SegmentId { get; set; }

		bool? UserReadReceiptNeeded { get; set; }

		DateTime? CreationDate { get; set; }

		DateTime? LastModificationDate { get; set; }

		string Submission { get; set; }
	}
}
