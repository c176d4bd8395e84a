/*
 * Records how long a step of a download took, for one table of the book, in the application log.
 */
using RALROZA.Common;
using RALROZA.Interfaces;

namespace RALROZA.Presenters.Default
{
    public class LogClass
    {
        private static readonly LogClass instance = new LogClass();

        private LogClass()
        {
        }

        public static LogClass Instance()
        {
            return instance;
        }

        /// <summary>
        /// Writes one timing record: the table and step, the rows handled (from offset, count of total)
        /// and the time taken.
        /// </summary>
        public void LogValue(TableRef table, DlActions action, long offset, long count, long total, int minutes, int seconds, int milliseconds)
        {
            Service.Log?.InfoFormat("Download timing: {0} {1} rows {2}+{3} of {4} took {5}:{6:00}.{7:000}",
                table, action, offset, count, total, minutes, seconds, milliseconds);
        }
    }
}
