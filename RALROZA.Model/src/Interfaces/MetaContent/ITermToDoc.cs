namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface ITermToDoc : ICommonTermToDoc
    {
    }
}
