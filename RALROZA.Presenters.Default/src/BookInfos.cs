/*
 * Bundles a book with its title and version info and, when the book's content and user content are
 * all loaded, starts a usage stopwatch and records the UTC open time. The constructor and
 * ResetActivityTimers run the same check, so for an unloaded book UsageTimer stays null and
 * OpenTime stays default.
 */
using System;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using System.Diagnostics;

namespace RALROZA.Presenters.Default
{
    internal class BookInfos
    {
        public IBookClass Book;
        public ITitleInfoLocal TitleInfo;
        public IVersionInfoLocal VersionInfo;
        public Stopwatch UsageTimer;
        public DateTime OpenTime;


        public BookInfos() { }
        public BookInfos(IBookClass book, ITitleInfoLocal titleInfo, IVersionInfoLocal versionInfo)
        {
            Book = book;
            TitleInfo = titleInfo;
            VersionInfo = versionInfo;
            if (IsContentLoaded && IsUserContentLoaded)
            {
                UsageTimer = new Stopwatch();
                UsageTimer.Start();
                OpenTime = DateTime.UtcNow;
            }
        }

        public bool IsContentLoaded => Book?.MetaContent != null && Book?.Content != null;

        public bool IsUserContentLoaded => Book?.MetaContent != null && Book?.MetaUserContent != null && Book?.UserContent != null;

        /// <summary>
        /// Replaces the stopwatch rather than restarting it, so anyone holding the old instance
        /// keeps its elapsed time; if content is not loaded, the previous timer and open time are
        /// left as they were.
        /// </summary>
        public void ResetActivityTimers()
        {
            if (IsContentLoaded && IsUserContentLoaded)
            {
                UsageTimer = new Stopwatch();
                UsageTimer.Start();
                OpenTime = DateTime.UtcNow;
            }
        }
    }
}
