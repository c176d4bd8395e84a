namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// The searchable content of a form submission on one document: its term ids.
    /// </summary>
    public interface IMetaSubmission
    {
        int SubmissionId { get; set; }

        int DocumentId { get; set; }

        int[] Content { get; set; }
    }
}
