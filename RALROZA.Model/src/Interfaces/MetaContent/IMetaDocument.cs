namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface IMetaDocument : ICommonMetaDocument, IDisposable
    {
    }
}
