/*
 * Groups the history versions of one step, identified by ID and Name, together with the ID and
 * name of the project that owns it.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    [Serializable]
    public class StepHistoryViewModel
    {
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }

        public int ID { get; set; }
        public string Name { get; set; }
        public IEnumerable<StepHistoryItemViewModel> HistoryItems { get; set; }
    }
}
