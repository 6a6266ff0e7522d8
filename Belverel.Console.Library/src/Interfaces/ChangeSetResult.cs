/*
 * Carries a change-set stream together with a Completed callback action.
 */
using System;
using System.IO;

namespace Belverel.Console.Library.Interfaces
{
    public class ChangeSetResult
    {
        public Stream Stream { get; set; }
        public Action Completed { get; set; }
    }
}
