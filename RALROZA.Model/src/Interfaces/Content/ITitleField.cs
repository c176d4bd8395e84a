namespace RALROZA.Model.Interfaces.Content
{
    public interface ITitleField
    {
        int Id { get; set; }
        string Value { get; set; }
    }
}
