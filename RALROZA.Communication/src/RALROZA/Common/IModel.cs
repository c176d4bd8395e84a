using System.Text;

namespace RALROZA.Common
{
	/// <summary>
	/// A row of a model table (annotation, favourite, document, term ...) that can be serialized
	/// per table and written out as a readable dump.
	/// </summary>
	public interface IModel
	{
		void AppendToStringBuilder(StringBuilder sb);
	}
}
