using System;
using System.Collections.Generic;
using System.IO;
using RALROZA.Common;
using RALROZA.Utility;

namespace RALROZA.Presenters.Interfaces
{
	/// <summary>
	/// A range of a document to be highlighted in the rendered HTML: the ranges merged into it
	/// decide its classes and attributes, and it writes the opening and closing tags around its text.
	/// </summary>
	public interface IHighlightZone : IRange, ICloneable
	{
		Dictionary<string, string> Attributes { get; }

		Dictionary<string, string> DataAttributes { get; }

		HashSet<string> Classes { get; }

		void Merge(IHighlightZone zone);

		void Merge(IRange range);

		void WriteStartFormatting(TextWriter writer);

		void WriteEndFormatting(TextWriter writer);
	}
}
