namespace RALROZA.Common
{
	/// <summary>
	/// Kind of a user form (stored as a short on its definition).
	/// </summary>
	public enum FormType : short
	{
		PublisherBulletin = 1,
		AnnotationTip = 2,
		Feedback = 3
	}
}
