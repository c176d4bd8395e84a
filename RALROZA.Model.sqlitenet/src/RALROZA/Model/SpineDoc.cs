/*
 * Defines SpineDoc, a data record holding a document number, an id and a text value, with a
 * dispose pattern whose cleanup body is empty.
 */
using RALROZA.Model.Interfaces.Content;
using System.Text;
using RALROZA.Utility;

namespace RALROZA.Model
{
    [Preserve]
    public class SpineDoc : Interfaces.Content.ISpineDoc
    {
        public SpineDoc()
        {
        }

        /// <inheritdoc />
        public int Document { get; set; }

        /// <inheritdoc />
        public int Id { get; set; }

        /// <inheritdoc />
        public string Value { get; set; }

        #region Methods

        /// <inheritdoc />
        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException("");
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
        }

        ~SpineDoc()
        {
            Dispose(false);
        }

        /// <summary>
        /// Subclasses override this to release resources; disposing is true when called from
        /// Dispose() and false when called from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
