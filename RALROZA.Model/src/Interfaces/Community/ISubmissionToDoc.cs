namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// Links a form submission to a document (page) of the book it is on.
    /// </summary>
    public interface ISubmissionToDoc
    {
        long SubmissionId { get; set; }

        int DocumentId { get; set; }
    }
}
