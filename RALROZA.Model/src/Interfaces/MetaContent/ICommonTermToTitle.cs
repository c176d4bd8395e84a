namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ICommonTermToTitle
    {
        int Id { get; set; }
        int HeadId { get; set; }
        int TermId { get; set; }
        int Position { get; set; }
    }
}
