namespace RALROZA.Common
{
	/// <summary>
	/// One logged change of user content to upload: table, kind of change, row guid and serialized row.
	/// </summary>
	public interface IMetaActionsData
	{
		TableRef ActionType { get; }
		ModificationType Modification { get; }
		Guid UCGuid { get; }
		byte[] SerializedUC { get; }
	}
}
