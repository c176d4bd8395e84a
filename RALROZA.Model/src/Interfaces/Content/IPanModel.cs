namespace RALROZA.Model.Interfaces.Content
{
    public interface IPanModel
    {
        int Id { get; }
        string Value { get; }
    }
}
