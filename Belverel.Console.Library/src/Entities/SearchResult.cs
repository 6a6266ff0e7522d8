/*
 * A search term's text, and the result of a search grouped into projects, steps, triggers and
 * store tables.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class SearchTerm
    {
        public string Text { get; set; }
    }

    public class SearchResult
    {
        /// <summary>
        /// Each collection starts out as an empty list rather than null.
        /// </summary>
        public ICollection<Project> Projects { get; set; } = new List<Project>();
        public ICollection<ProjectStep> Steps { get; set; } = new List<ProjectStep>();
        public ICollection<Trigger> Triggers { get; set; } = new List<Trigger>();
        public ICollection<StoreTable> StoreTables { get; set; } = new List<StoreTable>();
    }
}
