namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of the packed terms of one field.
	/// </summary>
	public interface IFieldToTermData
	{
		int FieldId { get; }
		byte[] Value { get; }
	}
}
