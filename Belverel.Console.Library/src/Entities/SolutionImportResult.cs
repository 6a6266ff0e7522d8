/*
 * Outcome of a solution import: validation errors, a success flag and a re-queue flag.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class SolutionImportResult
    {
        public IEnumerable<string> ValidationErrors { get; set; }
        public bool Success { get; set; }
        public bool ReQueue { get; set; }
    }
}
