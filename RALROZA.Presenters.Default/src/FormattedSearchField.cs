/*
 * Plain data holders with no behaviour that describe a search form: a named form carries its
 * inputs and a filter, each input may carry selectable list items, and the filter offers options
 * that each hold a set of integers.
 */
using System.Collections.Generic;
using Utility;

namespace RALROZA.Presenters.Default
{
    public class FormattedSearchField
    {
        public string Name;
        public string FormattedPrefix;
    }

    public class FormattedSearchForm
    {
        
        public string Name { get; set; }
        public string Resolution { get; set; }
        public IEnumerable<SearchFormInput> FormInputs { get; set; }
        public FormFilter FormFilter { get; set; }
    }

    public class SearchFormInput
    {
        public string Name { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public QueryCommand Query { get; set; }
        public string CommandPrefix { get; set; }
        public ListType ListType { get; set; }
        public IEnumerable<ListItem> ListItems { get; set; }
    }

    public class FormFilter
    {
        /// <summary>
        /// Held apart from the options' sets; nothing in these classes keeps it equal to any of
        /// them.
        /// </summary>
        public HashSet<int> DefaultFilter
        {
            get;
            set;
        }
        public string FilterDescription
        {
            get;
            set;
        }
        public IEnumerable<FilterListItem> FilterOptions
        {
            get;
            set;
        }
    }

    public class FilterListItem
    {
        /// <summary>
        /// Null until assigned, as with every reference property here, since none is initialized.
        /// </summary>
        public HashSet<int> Filter { get; set; }

        public string Label { get; set; }

        public bool IsSelected { get; set; }
    }

    public class ListItem
    {
        public string Value { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Nothing here limits how many items in a list are marked selected.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
