using System;

namespace RALROZA.Model
{
    /// <summary>
    /// Descriptive data of a book version: title, date and images.
    /// </summary>
    public interface IVersionMeta
    {
        byte[] CoverImage { get; set; }

        byte[] BackgroundImage { get; set; }

        string Title { get; set; }

        DateTime Date { get; set; }
    }
}
