/*
 * Store message tagged by a StoreMessageType, carrying a sequence of product cells and a failure
 * message string.
 */
using Interfaces.Model.Configuration;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Library
{
    public class StoreMessagePayload
    {
        public StoreMessageType StoreMessageType { get; set; }

        public IEnumerable<ILibraryProductCell> ProductCells { get; set; }

        public string FailureMessage { get; set; }
    }
}
