namespace RALROZA.Model.Interfaces.UserContent
{
    /// <summary>
    /// A row of the user's own content (annotation, favourite, note …) whose guid the server assigns.
    /// </summary>
    public interface IUserModel
    {
    }
}
