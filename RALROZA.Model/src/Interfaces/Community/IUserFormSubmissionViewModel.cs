namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// A user form submission together with the form definition it was filled in on, as the
    /// community and search views show it.
    /// </summary>
    public interface IUserFormSubmissionViewModel
    {
    }
}
