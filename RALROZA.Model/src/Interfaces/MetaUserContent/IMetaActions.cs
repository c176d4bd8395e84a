using RALROZA.Common;

namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface IMetaActions : IMetaActionsData
    {
        int Id { get; set; }
        int ActionId { get; set; }
        DateTime lastUpdateUTC { get; set; }
        TableRef ActionType { get; set; }
        ModificationType Modification { get; set; }
        byte[] SerializedUC { get; set; }
        string PsudoGuid { get; set; }
        Guid UCGuid { get; set; }
    }
}
