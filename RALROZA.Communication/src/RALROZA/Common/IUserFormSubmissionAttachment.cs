using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A file attached to a form submission.
	/// </summary>
	public interface IUserFormSubmissionAttachment
	{
		Guid TableGuid { get; }

		string Name { get; }

		string AttachmentExtension { get; }

		byte[] AttachmentData { get; }
	}
}
