using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// One page of a change set's updated rows.
    /// </summary>
    public class ChangeSetUpdatedTableViewModel
    {
        public int PageSize { get; set; }

        public int StepID { get; set; }

        public int Total { get; set; }

        public List<ChangeSetColumnViewModel> Columns { get; } = new List<ChangeSetColumnViewModel>();

        public List<ChangeSetUpdatedValueViewModel[]> Rows { get; } = new List<ChangeSetUpdatedValueViewModel[]>();
    }
}
