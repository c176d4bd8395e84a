using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using RALROZA.Common;
using System.Text.RegularExpressions;

namespace RALROZA.Utility
{
    /// <summary>
    /// This class is used to order and sort Id/Value string pairs alphabetically by boolean combinations without having to create an entire new ViewModel
    /// Notably used in the UIAppController to sort Glossaries alphabetically.
    /// </summary>
    public class PairedString : IIntValuePair
    {
        /// <summary>
        /// Allows you to compare Pairs by how their value Strings compare. Useful for ordering.
        /// </summary>
        public class StringComparison : IComparer<IIntValuePair>
        {
            int IComparer<IIntValuePair>.Compare(IIntValuePair x, IIntValuePair y)
            {
                return x.Value.ToLower().CompareTo(y.Value.ToLower());
            }
        }

        private static Regex StartsWithDigit = new Regex(@"^[0-9]");

        public virtual int Id { get; set; }
        public virtual string Value { get; set; }

        public override int GetHashCode()
        {
            return Id;
        }

        public PairedString(int id, string stringValue)
        {
            Id = id;
            Value = stringValue;
        }

        /// <summary>
        /// Numbers must always precede Letters in a hit list (according to SME requirements), so the custom comparator here ensures this ordering
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(IIntValuePair x, IIntValuePair y)
        {
            try
            {
                bool xStartsWithDigit = StartsWithDigit.IsMatch(x.Value);
                bool yStartsWithDigit = StartsWithDigit.IsMatch(y.Value);
                return (!xStartsWithDigit && yStartsWithDigit) ? 1 :  //If x first character is not a number and y first character is a number
                    (xStartsWithDigit && yStartsWithDigit || !xStartsWithDigit && !yStartsWithDigit) ? x.Value.CompareTo(y.Value) : //If first characters are the same compare normally
                        -1; //If x first character is a number and y first character is not a number
            }
            catch (Exception)
            {
                throw;
            }
        }

        public int CompareTo(IIntValuePair other)
        {
            return Id.CompareTo(other.Id);
        }

        public bool Equals(IIntValuePair obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Id == obj.Id;
        }

        public static int PairedToInt(IIntValuePair target)
        {
            return target.Id;
        }

        public static bool IsValidPair(IIntValuePair query)
        {
            return query.Id > 0;
        }
    }
}
