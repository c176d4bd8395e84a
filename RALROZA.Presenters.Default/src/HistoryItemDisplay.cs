/*
 * Turns one history item into a flat object of plain values that external clients receive as JSON.
 * The constructor copies every value from an IGenericHistoryItem and adds the caller's Index. The
 * empty constructor leaves all properties at their defaults, to be set one by one or by a
 * deserializer.
 */
using System;
using RALROZA.Common;
using Interfaces;
using RALROZA.Interfaces.Views;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Display item for the history/external client
    /// it has a flat dimension and simple props, so that it can be easily converted to a json output
    /// </summary>
    public class HistoryItemDisplay : IHistoryItemDisplay
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public int ObjectId { get; set; }
        public string SupplementaryText { get; set; }
        public string SecondaryText { get; set; }
        public DateTime CreationDate { get; set; }
        public HistoryType Type { get; set; }
        public string RawData { get; set; }

        public string Outspots { get; set; }
        public string Selector { get; set; }
   
        public HistoryItemDisplay() { }

        /// <summary>
        /// The item must not be null, since every property is read from it; Index comes from the
        /// caller, not from the item.
        /// </summary>
        public HistoryItemDisplay(int index, IGenericHistoryItem item) { 
            Index = index;

            Id = item.Id;
            ObjectId = item.ObjectId;
            SupplementaryText = item.SupplementaryText;
            SecondaryText = item.SecondaryText;
            CreationDate = item.CreationDate;
            Type = item.Type;
            RawData = item.RawData;

            Outspots = item.Outspots;
            Selector = item.Selector;
        }
    }
}
