namespace RALROZA.Model.Interfaces.Content
{
    public interface ITitleTerm
    {
    }
}
