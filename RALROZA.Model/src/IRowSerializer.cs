using RALROZA.Common;

namespace RALROZA.Model
{
    /// <summary>
    /// Turns a model row into the bytes of its table's wire format and back.
    /// </summary>
    public interface IRowSerializer
    {
        byte[] Serialize(TableRef table, IModel model);

        IModel Deserialize(TableRef table, byte[] model);
    }
}
