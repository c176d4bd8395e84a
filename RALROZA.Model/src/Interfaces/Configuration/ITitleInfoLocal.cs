using System;
using System.Collections.Generic;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// A title as this app stores it, with its versions.
    /// </summary>
    public interface ITitleInfoLocal
    {
        int Id { get; set; }

        int PublisherId { get; set; }

        Guid TitleRef { get; set; }

        byte[] SplashpagePortrait { get; set; }

        byte[] SplashpageLandscape { get; set; }

        string ProductCode { get; set; }

        string MasterCode { get; set; }

        string TitleName { get; set; }

        Guid PublisherRef { get; set; }

        IEnumerable<IVersionInfoLocal> Versions { get; set; }
    }
}
