using System;
using System.Collections.Generic;
using RALROZA.Common;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// A publisher stored locally, with the titles of it that the user has.
    /// </summary>
    public interface IPublisherInfoLocal
    {
        int Id { get; set; }

        Guid PublisherRef { get; set; }

        string Name { get; set; }

        IEnumerable<ITitleInfo> Titles { get; set; }

        void AssociateTitle(ITitleInfoLocal title);

        void AssociateTitle(IEnumerable<ITitleInfoLocal> titles);
    }
}
